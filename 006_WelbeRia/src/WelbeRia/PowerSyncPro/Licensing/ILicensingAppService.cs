using Abp.Application.Services;

namespace WelbeRia.PowerSyncPro.Licensing;

public interface ILicensingAppService : IApplicationService
{
    Task<LicenceSupportDetailsDto> GetLicenceSupportDetailsAsync();
}

public class LicenceSupportDetailsDto
{
    public bool IsLicenseValid { get; set; }
}
