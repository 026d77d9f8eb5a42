/*
 * Exposes the registry store's "URL" value as a display name, reading it afresh on every access.
 */
namespace ServiceDiscovery
{
    public class UrlSettingsProvider : IDisplayable
    {
        private readonly IRegistryStore _registryStore;

        public UrlSettingsProvider(IRegistryStore registryStore)
        {
            _registryStore = registryStore;
        }

        public string DisplayName
        {
            get
            {
                object value = _registryStore.ReadValue("URL");
                // A missing value gives null, and any other value is turned into text with
                // ToString.
                if (value == null)
                {
                    return null;
                }
                return value.ToString();
            }
        }
    }
}
