namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint;

public interface IServiceConnectionContext
{
    /// <summary>
    /// Raised each time GetServiceConnections has replaced ServiceConnections.
    /// </summary>
    event EventHandler? Connections_Refreshed;

    ServiceConnectionQueue? ServiceConnections { get; }

    ServiceConnectionQueue GetServiceConnections();
}
