/*
 * Declares a certificate updater run asynchronously against the password sync service client with
 * a cancellation token.
 */
using static WelbeRia.PowerSyncPro.Driver.Data.RemotePasswordSyncService;
using WelbeRia.PowerSyncPro.SyncAgent.Resources;

namespace WelbeRia.PowerSyncPro.SyncAgent
{
    public interface ISyncAgentPeriodicCertificateUpdater
    {
        Task Run(RemotePasswordSyncServiceClient client,
                 CancellationToken cancellationToken);
    }
}
