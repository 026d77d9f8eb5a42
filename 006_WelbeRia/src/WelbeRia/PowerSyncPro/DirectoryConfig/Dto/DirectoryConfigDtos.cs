using Abp.Application.Services.Dto;

namespace WelbeRia.PowerSyncPro.DirectoryConfig.Dto;

public class DirectoryDto : EntityDto
{
    public string Name { get; set; }

    public DirectoryType Type { get; set; }

    public bool HasEncryptionPassword { get; set; }

    public int? TenantId { get; set; }

    public DateTime? BulkJoinTokenExpiry { get; set; }
}

public class GetDirectoriesRequest : PagedResultRequestDto
{
    public enum DirectoryTypes
    {
        Operational
    }

    public DirectoryTypes? Type { get; set; }
}

public class DirectoryTypeDto : EntityDto
{
    public string Name { get; set; }
}

public class DirectoryEditViewDto : EntityDto
{
    public string Name { get; set; }
}

public class ActiveDirectoryEditViewDto : DirectoryEditViewDto
{
}

public class AzureActiveDirectoryEditViewDto : DirectoryEditViewDto
{
}

public class GoogleDirectoryEditViewDto : DirectoryEditViewDto
{
}

public class GetDirectoryNameRequest
{
    public int? DirectoryId { get; set; }

    public int? SyncProfileId { get; set; }
}

public class CreateOrEditSmtpDomainDto : EntityDto<int?>
{
}

public class GetSmtpDomainsRequest : PagedResultRequestDto
{
}

public class DirectoryIgnoredObjectDto : EntityDto<Guid>
{
}
