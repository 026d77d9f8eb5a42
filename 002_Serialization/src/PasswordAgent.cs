using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Agents;

namespace Serialization;

/// <summary>
/// The password agent's identity and settings (HKLM\SOFTWARE\WelbeRia\Password Agent).
/// </summary>
public sealed class PasswordAgent : AgentBase
{
    public PasswordAgent(ILoggerFactory loggerFactory) : base(null, loggerFactory)
    {
    }

    public override AgentType AgentType => AgentType.PasswordAgent;
}
