/*
 * Reads the proxy settings. The endpoint list comes from the bound configuration, and the REST and
 * host URLs come from the local machine registry. All three are read on every property access, not
 * cached.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.AgentProxy.Configuration.Model;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace WelbeRia.PowerSyncPro.AgentProxy.Configuration
{
    public class ConfigurationProvider : IConfigurationProvider
    {
        private IConfiguration _configuration;

        private const string REGISTRY_HIVE = @"HKEY_LOCAL_MACHINE\Software\WelbeRia\Remote Agent Proxy";

        private const string REGISTRY_KEY_RESTURL = "RESTURL";

        private const string REGISTRY_KEY_HOSTURL = "HOSTURL";

        public ConfigurationProvider(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public List<PspEndpointConfig> Endpoints
        {
            get
            {
                // Binds a new list on each access and yields null when the section is absent.
                return _configuration.GetSection("endpoints").Get<List<PspEndpointConfig>>();
            }
        }

        public string PspRESTUrl
        {
            get
            {
                // Registry.GetValue returns null when the key or value is absent, so ToString
                // throws and the value must exist.
                return Registry.GetValue(REGISTRY_HIVE, REGISTRY_KEY_RESTURL, null).ToString();
            }
        }

        public string PspUrl
        {
            get
            {
                return Registry.GetValue(REGISTRY_HIVE, REGISTRY_KEY_HOSTURL, null).ToString();
            }
        }
    }
}
