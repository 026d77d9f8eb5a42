using Abp.Application.Services;
using WelbeRia.PowerSyncPro.Agents.Dto;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Common.Enums;

namespace WelbeRia.PowerSyncPro.Agents;

public interface IAgentsAppService : IApplicationService
{
    Task<List<string>> GetAgentTypes(bool includeTrashed);

    Task<List<string>> GetOperatingSystems(bool includeTrashed);

    Task<List<string>> GetAgentDirectories(bool includeTrashed);

    Task<IReadOnlyList<AgentDto>> GetAgentsByDirectoryId(int? directoryId);

    Task<List<AgentDto>> GetClients();

    Task<List<AgentDto>> GetClientByType(ClientType clientType);

    Task<List<string>> GetTargetSystemFilter(bool includeTrashed);

    Task<List<string>> GetStatusesFilter(bool includeTrashed);

    Task<List<string>> GetTypesFilter(bool includeTrashed);

    Task<string> CsvExport(GetAgentsRequest input);

    Task<List<string>> GetUniqueClaimNamesFromAllAgentsAsync(bool includeTrashed);
}

public interface IAgentsFailedCommunicationsAppService : IApplicationService
{
    Task<string> GetAgentFailedCommunications(GetFailedCommunicationRequest input);

    Task<string> GetFailedCommunicationsCsv(GetFailedCommunicationRequest input);
}

/// <summary>The agents' registration calls (POST /Agent/Register, /Deregister, /UpdateRegisteredDomain).</summary>
public interface IAgentRegisterAppService : IApplicationService
{
    Task<AgentMessage> Register(RegisterAgentDto request);

    Task<AgentMessage> Deregister(AgentMessage request);

    Task<AgentMessage> UpdateRegisteredDomain(AgentMessage request);
}

public interface IBulkEnrollmentTokenAppService : IApplicationService
{
}
