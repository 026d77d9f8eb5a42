// Stand-in for the licence service: there is no licence server here, so every licence is refused.
using Abp.Application.Services;
using WelbeRia.PowerSyncPro.Licensing;

namespace WelbeRia.PowerSyncPro.Web.Licensing;

public class LicensingAppService : ApplicationService, ILicensingAppService
{
    public Task<LicenceSupportDetailsDto> GetLicenceSupportDetailsAsync()
    {
        return Task.FromResult(new LicenceSupportDetailsDto { IsLicenseValid = false });
    }
}
