/*
 * Declares what an agent exposes: its type, computer and domain names with their SIDs, an optional
 * settable id, and settings.
 */
namespace WelbeRia.PowerSyncPro.Agents
{
    public interface IAgent
    {
        AgentType AgentType { get; }
        string ComputerName { get; }
        string DomainName { get; }
        string DomainSid { get; }
        string ComputerSid { get; }
        Guid? AgentId { get; set; }
        IAgentSettings Settings { get; }
        bool EnsureDomainLoaded(bool forceReset);
        string GetDomain();
    }
}
