using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.ComplexFunctions;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.SyncProfiles;

namespace WelbeRia.PowerSyncPro.SyncProfileTemplates.Dto;

public class SyncProfileTemplateDto : EntityDto<Guid>
{
    public string Name { get; set; }

    public DirectoryType SourceType { get; set; }

    public DirectoryType TargetType { get; set; }

    public ObjectType ObjectType { get; set; }

    public MatchObjectType MatchType { get; set; }

    public int SyncType { get; set; }

    public int CreateType { get; set; }
}

public class CreateOrEditSyncTemplateDto : EntityDto<Guid>
{
    public int SourceDirectoryTypeId { get; set; }

    public int DestinationDirectoryTypeId { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string Template { get; set; }
}

public class SimpleExpressionTemplateDto : EntityDto<Guid>
{
    public string Output { get; set; }
}

public class GetSimpleExpressionTemplatesRequest : PagedResultRequestDto
{
}

public class ComplexExpressionTemplateDto : EntityDto<Guid>
{
    public string Name { get; set; }
}

public class EditComplexExpressionTemplateDto : EntityDto<Guid>
{
    public string Name { get; set; }
}

public class GetComplexExpressionTemplatesForTypeRequest
{
    public int DestinationDirectoryTypeId { get; set; }

    public int DirectoryTypeId { get; set; }

    public ComplexFunctionType ComplexFunctionType { get; set; }
}
