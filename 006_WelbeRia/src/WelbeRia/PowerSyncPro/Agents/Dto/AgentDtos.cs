using Abp.Application.Services.Dto;

namespace WelbeRia.PowerSyncPro.Agents.Dto;

public class AgentDto : EntityDto<Guid>
{
    public string Name { get; set; }
}

public class GetAgentsRequest : PagedResultRequestDto
{
}

public class GetFailedCommunicationRequest : PagedResultRequestDto
{
    public bool IsPaged { get; set; } = true;

    public void PagingEnabled(bool enabled)
    {
        IsPaged = enabled;
    }
}
