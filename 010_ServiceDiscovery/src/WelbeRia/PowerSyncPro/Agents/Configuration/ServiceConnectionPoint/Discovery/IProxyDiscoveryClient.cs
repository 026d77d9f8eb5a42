namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Discovery;

public interface IProxyDiscoveryClient
{
    /// <summary>
    /// The addresses published by the service connection points in the directory.
    /// </summary>
    List<string> GetProxyUrls();
}
