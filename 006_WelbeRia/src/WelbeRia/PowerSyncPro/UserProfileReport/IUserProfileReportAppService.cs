using Abp.Application.Services;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.UserProfileReport.Dto;

namespace WelbeRia.PowerSyncPro.UserProfileReport;

public interface IUserProfileReportAppService : IApplicationService
{
    Task ProcessUserProfilesAsync(AgentMessage request);

    IEnumerable<string> GetFieldSelections();

    Task<string> GetReport(GetUserProfileReportRequest input);
}
