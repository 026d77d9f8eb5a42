/*
 * Declares a component that exposes an OnDomainStateUpdated event alongside a NotifyDomainsUpdated
 * method for announcing domain updates.
 */
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Driver.Data;
using static WelbeRia.PowerSyncPro.Driver.Data.AgentControlLoop;
using WelbeRia.PowerSyncPro.SyncAgent.Resources;

namespace WelbeRia.PowerSyncPro.SyncAgent
{
    public interface IDomainStateSavedHandler
    {
        event DomainStateSavedHandler.DomainStateUpdatedEventHandler OnDomainStateUpdated;

        void NotifyDomainsUpdated();
    }
}
