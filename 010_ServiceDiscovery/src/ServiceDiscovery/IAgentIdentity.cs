/*
 * Contract exposing an agent's type, machine and domain names and SIDs, its registry store, and a
 * call that applies changes.
 */
namespace ServiceDiscovery
{
    using WelbeRia.PowerSyncPro.Agents;
    using System;
    using System.Security;

    public interface IAgentIdentity
    {
        AgentType AgentType { get; }
        string ComputerName { get; }
        string DomainName { get; }
        string DomainSid { get; }
        string ComputerSid { get; }
        /// <summary>
        /// The only member with a setter; it is nullable, so it can hold no identifier at all.
        /// </summary>
        Guid? AgentId { get; set; }
        IRegistryStore Registry { get; }
        bool ApplyChanges(bool force);
        string GetDisplayName();
    }
}
