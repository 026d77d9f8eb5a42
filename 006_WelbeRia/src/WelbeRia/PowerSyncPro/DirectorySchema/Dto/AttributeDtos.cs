using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.SyncProfiles;

namespace WelbeRia.PowerSyncPro.DirectorySchema.Dto;

public class AttributeDto
{
    public string Name { get; set; }
}

public class GetAttributesForDirectoryTypeRequest
{
    public DirectoryType? DirectoryType { get; set; }

    public int DirectoryTypeId { get; set; }

    public bool IncludeDeletionTypes { get; set; }
}

public class GetAttributesForDirectoryRequest
{
    public int DirectoryId { get; set; }

    public ObjectType? ObjectType { get; set; }
}

public class GetAttributesForDirectoryAndMatchObjectTypeRequest : GetAttributesForDirectoryRequest
{
    public MatchObjectType MatchObjectType { get; set; }

    public bool IncludeSystemAttributes { get; set; }
}
