/*
 * Lists two proxy kinds, Uri and Query, and Uri is the default value because it comes first.
 */
namespace WelbeRia.PowerSyncPro.AgentProxy.HttpProxy
{
    public enum ProxyType
    {
        Uri,
        Query
    }
}
