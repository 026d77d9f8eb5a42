using Abp.Application.Services;
using WelbeRia.PowerSyncPro.RunbookStatusReport.Dto;

namespace WelbeRia.PowerSyncPro.RunbookStatusReport;

public interface IRunbookStatusReportService : IApplicationService
{
    Task<string> GetRunbookStatusReport(GetRunbookStatusReportRequest input);
}
