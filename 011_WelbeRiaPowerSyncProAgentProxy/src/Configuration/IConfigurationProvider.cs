/*
 * Contract for the proxy's settings: the configured forwarding endpoints and the REST and host
 * base URLs.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.AgentProxy.Configuration.Model;


namespace WelbeRia.PowerSyncPro.AgentProxy.Configuration
{
    public interface IConfigurationProvider
    {
        List<PspEndpointConfig> Endpoints { get; }
        string PspRESTUrl { get; }
        string PspUrl { get; }
    }
}
