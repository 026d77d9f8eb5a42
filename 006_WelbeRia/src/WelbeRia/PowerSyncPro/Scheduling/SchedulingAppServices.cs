using Abp.Application.Services;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.Scheduling.Dto;

namespace WelbeRia.PowerSyncPro.Scheduling;

public interface IScheduleAppService : IApplicationService
{
    Task<ScheduleDto> GetSchedule();
}

public interface IStartTimeOptionAppService : IApplicationService
{
    ListResultDto<StartTimeOptionDto> GetStartTimeOptions();
}
