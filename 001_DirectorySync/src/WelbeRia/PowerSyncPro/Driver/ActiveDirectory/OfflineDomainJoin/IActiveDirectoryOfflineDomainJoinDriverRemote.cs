/*
 * Adds AllocateToCommand, which binds the driver to one command's transport before packages are
 * generated.
 */
using WelbeRia.PowerSyncPro.ProxyAgent;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.OfflineDomainJoin
{
    public interface IActiveDirectoryOfflineDomainJoinDriverRemote : IActiveDirectoryOfflineDomainJoinDriver
    {
        IDataTransport AllocateToCommand(string commandCorrelationId);
    }
}
