/*
 * A sealed hosted agent whose reported agent type is always the migration agent.
 */
using WelbeRia.PowerSyncPro.Agents;
using Microsoft.Extensions.Logging;

namespace Migration;

[HostedService]
public sealed class SyncAgent : AgentBase, DeviceInfoProvider
{
    private readonly AgentType _agentType = AgentType.MigrationAgent;
    
    /// <summary>
    /// Only the logger factory comes from the caller; the base receives null as its first argument.
    /// </summary>
    public SyncAgent(ILoggerFactory loggerFactory) : base(null, loggerFactory)
    {
    }

    public override AgentType AgentType => _agentType;
}
