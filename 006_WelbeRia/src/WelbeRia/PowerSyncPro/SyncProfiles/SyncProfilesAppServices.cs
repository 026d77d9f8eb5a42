using Abp.Application.Services;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;

namespace WelbeRia.PowerSyncPro.SyncProfiles;

public enum MatchObjectType
{
}

public static class SyncProfileConsts
{
    public const int MaxNameLength = 256;
}

public interface ISyncProfilesAppService : IApplicationService
{
    ListResultDto<SyncProfileDto> GetAll();

    Task<PagedResultDto<SyncProfileDto>> GetAll(GetSyncProfilesRequest input);

    Task<PagedResultDto<SyncProfileDto>> GetSyncProfiles(GetSyncProfilesRequest input);

    Task<PagedResultDto<SyncProfileDto>> GetSyncProfilesAsync(GetSyncProfilesRequest input);

    Task<SyncProfileForEditDto> GetSyncProfileForEdit(int id, bool includeContainers);

    Task<SyncProfileForEditDto> GetSyncProfileForEditAsync(int id, bool includeContainers);

    /// <summary>The sync profiles that serve as templates for new ones.</summary>
    ListResultDto<SyncProfileDto> GetSyncProfileTemplates();

    Task<string> GetSyncProfilesAsCsv(GetSyncProfilesRequest input);
}

public interface ISyncSourceContainerAppService : IApplicationService
{
    Task<ListResultDto<SyncSourceContainerDto>> GetAll(GetSyncContainersRequest input);

    Task<ListResultDto<SyncSourceContainerDto>> GetAll(int templateSyncProfileId, int directoryId);
}

public interface ISyncTargetContainerAppService : IApplicationService
{
    Task<ListResultDto<SyncTargetContainerDto>> GetAll(GetSyncContainersRequest input);

    Task<ListResultDto<SyncTargetContainerDto>> GetSyncContainers(GetSyncContainersRequest input);
}

public interface IObjectTypesAppService : IApplicationService
{
    ListResultDto<ObjectTypeDto> GetAll();
}

public interface ISyncActionsAppService : IApplicationService
{
    ListResultDto<SyncActionDto> GetAll();
}

public interface IEnableOptionsAppService : IApplicationService
{
    ListResultDto<EnableOnCreateOptionDto> GetAll();

    ListResultDto<EnableOnUpdateOptionDto> GetDisableOptions();
}

public interface ISyncMatchRulesAppService : IApplicationService
{
    Task<CreateOrEditMatchRuleDto> GetSyncMatchRuleForEdit(int id);

    string MatchRuleCsvExportHeader();

    Task<string> ExportSyncMatchRulesToCsv(GetSyncMatchRulesRequest input);
}

public interface ISyncMapRulesAppService : IApplicationService
{
    Task<CreateOrEditMapRuleDto> GetSyncMapRuleForEditAsync(int id);

    string ExportTemplate();

    Task<string> ExportTAsync(GetSyncMapRulesRequest input);
}
