using Abp.Application.Services;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.SingleObjectReport.Dto;

namespace WelbeRia.PowerSyncPro.SingleObjectReport;

public interface ISingleObjectReportAppService : IApplicationService
{
    Task<ObjectReportDto> Get(EntityDto<Guid> input);

    Task<ObjectReportDto> Get(EntityDto<Guid> input, EntityDto<string> sourceObjectId);

    Task<ObjectReportDto> GetDetailsForSourceAsEntityDto(EntityDto<Guid> input);

    Task<ObjectReportDto> GetDetailsForTargetAsEntityDto(EntityDto<Guid> input);
}
