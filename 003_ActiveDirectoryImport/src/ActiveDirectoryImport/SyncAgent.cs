using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Agents;

namespace ActiveDirectoryImport;

/// <summary>This machine as the sync agent: its identity and the settings kept under its agent type.</summary>
internal sealed class SyncAgent : AgentBase
{
    public SyncAgent(ILoggerFactory loggerFactory) : base(null, loggerFactory)
    {
    }

    public override AgentType AgentType => AgentType.SyncAgent;
}
