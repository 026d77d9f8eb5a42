using Abp.Application.Services;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.Logging.Dtos;

namespace WelbeRia.PowerSyncPro.Logging;

public enum JobType
{
    RefreshSchemaJob,
    ImportContainersJob,
    ImportObjectJob,
    SyncJob,
    ExportJob,
    PasswordSyncJob,
    SidHistorySyncJob
}

public interface ILoggingAppService : IApplicationService
{
    Task<ListResultDto<JobTypeDto>> GetJobTypes();

    Task<ListResultDto<ServerityDto>> GetSeverities();

    Task<ListResultDto<ServerityDto>> GetServerityList();

    Task<string> ExportToCsv(GetLogsRequest input);

    Guid GetObjectIdFromString(string objectId, int directoryId);

    string GetDirectoryName(int directoryId);
}
