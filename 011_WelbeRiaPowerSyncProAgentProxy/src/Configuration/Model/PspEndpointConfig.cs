/*
 * One forwarded endpoint from configuration, where Endpoint is the path prefix that gets proxied.
 */
namespace WelbeRia.PowerSyncPro.AgentProxy.Configuration.Model
{
    public class PspEndpointConfig
    {
        public PspEndpointConfig() { }

        public string Name { get; set; }
        public string Endpoint { get; set; }
    }
}
