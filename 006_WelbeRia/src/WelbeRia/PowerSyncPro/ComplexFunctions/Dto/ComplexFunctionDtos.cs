using Abp.Application.Services.Dto;

namespace WelbeRia.PowerSyncPro.ComplexFunctions.Dto;

public class ComplexFunctionDto : EntityDto
{
    public string Name { get; set; }
}

public class ComplexFunctionTypeDto : EntityDto
{
    public string Name { get; set; }
}

public class EditComplexFunctionDto : EntityDto
{
    public string Name { get; set; }
}

public class GetComplexFunctionsRequest : PagedResultRequestDto
{
}

public class GetComplexFunctionsForSyncProfileRequest
{
    public int SyncProfileId { get; set; }

    public ComplexFunctionType? ComplexFunctionType { get; set; }

    public ComplexFunctionType? ComplexFunctionTypeId { get; set; }
}

public class GetScopingExpressionsForDirectoryRequest
{
    public int DirectoryId { get; set; }
}
