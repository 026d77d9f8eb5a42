/*
 * Shared fields every derived agent payload carries: machine name, domain, agent type, agent
 * version and OS version.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos;
public abstract class AgentPayload
{
    public string ComputerName { get; set; }
    public string Domain { get; set; }
    public AgentType AgentType { get; set; }
    public string Version { get; set; }
    public string OSVersion { get; set; }
}
