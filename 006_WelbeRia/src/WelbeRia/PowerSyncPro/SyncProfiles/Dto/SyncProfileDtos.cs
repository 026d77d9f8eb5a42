using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.SyncProfiles.Dto;

public class SyncProfileDto : EntityDto
{
    public string Name { get; set; }

    public string SourceDirectoryName { get; set; }

    public DirectoryType SourceType { get; set; }

    public DirectoryType TargetType { get; set; }
}

public class SyncProfileForEditDto : EntityDto
{
    public int DirectoryId { get; set; }

    public ObjectType? InitiatingObject { get; set; }

    public int SourceDirectoryId { get; set; }

    public int TargetDirectoryId { get; set; }

    public int DataDirectoryId { get; set; }

    public MatchObjectType MatchObjectType { get; set; }

    public string TargetContainerDN { get; set; }
}

public class GetSyncProfilesRequest : PagedResultRequestDto
{
}

public class ObjectTypeDto : EntityDto
{
    public string Name { get; set; }
}

public class SyncActionDto : EntityDto
{
    public string Name { get; set; }
}

public class MatchObjectTypeDto : EntityDto
{
    public string Name { get; set; }
}

public class EnableOnCreateOptionDto : EntityDto
{
    public string Name { get; set; }
}

public class EnableOnUpdateOptionDto : EntityDto
{
    public string Name { get; set; }
}

public class SyncSourceContainerDto
{
    public int Id { get; set; }

    public int? ParentID { get; set; }

    public int? SyncSourceContainerId { get; set; }

    public bool IncludeAllChildren { get; set; }

    public bool IsSelected { get; set; }

    public string Name { get; set; }

    public string DN { get; set; }
}

public class SyncTargetContainerDto
{
    public int Id { get; set; }

    public int? ParentID { get; set; }

    public int? ParentId { get; set; }

    public int? SyncTargetContainerId { get; set; }

    public string Name { get; set; }

    public string TargetDN { get; set; }
}

public class GetSyncContainersRequest
{
    public int? SyncProfileId { get; set; }

    public int? DirectoryId { get; set; }

    public bool IncludeAssignedTargetGroups { get; set; }

    public bool OnlyActiveTargetGroups { get; set; }
}

public class CreateOrEditMatchRuleDto : EntityDto<int?>
{
    public class GivenOptions
    {
    }

    public int SyncProfileId { get; set; }
}

public class CreateOrEditMapRuleDto : EntityDto<int?>
{
    public int SyncProfileId { get; set; }
}

public class GetSyncMatchRulesRequest : PagedResultRequestDto
{
}

public class GetSyncMapRulesRequest : PagedResultRequestDto
{
}
