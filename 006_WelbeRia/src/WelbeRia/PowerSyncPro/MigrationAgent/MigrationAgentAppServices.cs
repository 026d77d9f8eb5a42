using Abp.Application.Services;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;

namespace WelbeRia.PowerSyncPro.MigrationAgent;

/// <summary>The Migration Agents' calls to /Agent/*.</summary>
public interface IMigrationAgentAppService : IApplicationService
{
    Task<AgentMessage> ProcessRunbooks(AgentMessage request);

    Task<AgentMessage> GetDomainTranslationTable(AgentMessage request);

    Task<AgentMessage> GetUpnTranslationTable(AgentMessage request);

    Task UpdateRunbookProgress(AgentMessage request);

    Task TranslateLogEntries(AgentMessage request);

    Task<AgentMessage> OfflineDomainJoin(AgentMessage request);

    Task<AgentMessage> TranslateUsersForMigration(AgentMessage request);
}

public interface IBatchesAppService : IApplicationService
{
    Task<CreateOrEditBatchDto> Get(Guid id);

    Task<ListResultDto<BatchDto>> GetAllAsync(BatchRequestDto input);

    Task<ListResultDto<BatchDto>> GetAllBatchesAsync(GetAllBatchesRequest input);
}

public interface IRunbooksAppService : IApplicationService
{
    Task<ListResultDto<RunbookNameDto>> GetAllAsync(RunbookRequestDto input);

    Task<ListResultDto<RunbookNameDto>> GetRunbookNamesAsync(GetRunbookNameRequest input);

    Task<CreateOrEditRunbookDto> GetRunbookForEdit(Guid id);

    Task<ListResultDto<PrerequisiteRunbookDto>> GetRunbookPrerequisitesWhichMustCompleteBefore(GetRunbookPrerequisiteOptions input);
}

public interface IBatchRunbooksAppService : IApplicationService
{
}

public interface ITimezoneTypesAppService : IApplicationService
{
    IEnumerable<TimezoneTypeDto> Get();
}

public interface ICheckTranslationEntriesAppService : IApplicationService
{
    Task<string> GenerateCsvAsync(GetCheckTranslationEntriesRequest input);
}

public interface IMigrationProgressAppService : IApplicationService
{
    Task<string> CreateCsv(GetAllMigrationProgressDetailRequest input);
}

public interface IRunbookLogsAppService : IApplicationService
{
    Task<string> CreateCsv(GetMigrationProgressLogsRequest input);
}

public enum RunbookFileDownloadType
{
}

public interface IRunbookFileDownloadAppService : IApplicationService
{
    Task<RunbookFileInformationDto> DownloadRunbookFile(Guid runbookId, RunbookFileDownloadType fileToDownload, int tenantId);
}
