/*
 * Pairs one agent's Guid with a list of details about other agents.
 */
using WelbeRia.PowerSyncPro.Agents.Dtos;

namespace WelbeRia.PowerSyncPro.Driver.Data;

public class AgentPublicDetailsHeader
{
    public List<AgentPublicDetails> OtherAgentDetails { get; set; }

    public Guid AgentId { get; set; }
}
