using Abp.Application.Services;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.MultiTenancy.Dto;

namespace WelbeRia.PowerSyncPro.MultiTenancy;

public interface ITenantAppService : IApplicationService
{
    Task<PagedResultDto<TenantDto>> GetAllAsync(PagedTenantResultRequestDto input);
}

public interface ITenantSettingsAppService : IApplicationService
{
    Task<bool> IsUsingPreviewFeatures();
}
