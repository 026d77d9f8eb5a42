using Abp.Application.Services.Dto;

namespace WelbeRia.PowerSyncPro.RunbookStatusReport.Dto;

public class GetRunbookStatusReportRequest : PagedResultRequestDto
{
}
