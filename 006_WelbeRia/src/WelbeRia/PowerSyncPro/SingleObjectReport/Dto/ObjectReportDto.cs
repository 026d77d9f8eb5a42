using Abp.Application.Services.Dto;

namespace WelbeRia.PowerSyncPro.SingleObjectReport.Dto;

public class ObjectReportDto : EntityDto<Guid>
{
}
