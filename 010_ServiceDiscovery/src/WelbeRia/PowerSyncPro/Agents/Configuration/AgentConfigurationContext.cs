/*
 * Exposes the agent's DefaultUri setting as a string, null when the setting's value is null.
 */
namespace WelbeRia.PowerSyncPro.Agents.Configuration;

/// <summary>
/// Configuration
/// </summary>
public class AgentConfigurationContext(IAgentSettings agentSettings) : IAgentConfigurationContext
{
    public string? DefaultUri => agentSettings.GetValue("DefaultUri")?.ToString();
}
