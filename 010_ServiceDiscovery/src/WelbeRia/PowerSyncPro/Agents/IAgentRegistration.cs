/*
 * Declares agent registration, deregistration and a registered check, plus a settable logger for
 * errors.
 */
using WelbeRia.PowerSyncPro.Agents.Interfaces;

namespace WelbeRia.PowerSyncPro.Agents;

public interface IAgentRegistration
{
    IAgentLogger AgentLogger { get; set; }

    bool Deregister();

    bool IsRegistered();

    bool Register(string url = null, bool throwOnError = false, CancellationToken cancellationToken = default);
}
