using Abp.Application.Services;
using WelbeRia.PowerSyncPro.Sessions.Dto;

namespace WelbeRia.PowerSyncPro.Sessions;

public interface ISessionAppService : IApplicationService
{
    Task<GetCurrentLoginInformationsOutput> GetCurrentLoginInformations();
}
