using Abp.Application.Services.Dto;

namespace WelbeRia.PowerSyncPro.MultiTenancy.Dto;

public class TenantDto : EntityDto
{
    public string TenancyName { get; set; }
}

public class PagedTenantResultRequestDto : PagedResultRequestDto
{
    public bool? IsActive { get; set; }
}
