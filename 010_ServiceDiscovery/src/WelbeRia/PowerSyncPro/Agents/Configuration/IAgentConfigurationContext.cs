namespace WelbeRia.PowerSyncPro.Agents.Configuration;

public interface IAgentConfigurationContext
{
    /// <summary>
    /// The server or proxy address used when no service connection point is found.
    /// </summary>
    string? DefaultUri { get; }
}
