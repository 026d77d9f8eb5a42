using Abp.Application.Services.Dto;

namespace WelbeRia.PowerSyncPro.PasswordSyncing.Dto;

public class PasswordSyncReportRequest : PagedResultRequestDto
{
}
