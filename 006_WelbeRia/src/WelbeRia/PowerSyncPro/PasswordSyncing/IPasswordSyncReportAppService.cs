using Abp.Application.Services;
using WelbeRia.PowerSyncPro.PasswordSyncing.Dto;

namespace WelbeRia.PowerSyncPro.PasswordSyncing;

public interface IPasswordSyncReportAppService : IApplicationService
{
    Task<string> GenerateCSVData(PasswordSyncReportRequest input);
}
