using Abp.Application.Services.Dto;

namespace WelbeRia.PowerSyncPro.UserProfileReport.Dto;

public class GetUserProfileReportRequest : PagedResultRequestDto
{
}
