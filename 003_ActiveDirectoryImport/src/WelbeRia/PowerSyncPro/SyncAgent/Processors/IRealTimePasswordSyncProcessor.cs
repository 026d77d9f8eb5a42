/*
 * Declares an asynchronous real-time password sync processor, given the password sync service
 * client, a job logging client and a cancellation token.
 */
using static WelbeRia.PowerSyncPro.Driver.Data.RemoteJobLoggingProcess;
using static WelbeRia.PowerSyncPro.Driver.Data.RemotePasswordSyncService;

namespace WelbeRia.PowerSyncPro.SyncAgent.Processors
{
    public interface IRealTimePasswordSyncProcessor
    {
        Task Run(RemotePasswordSyncServiceClient remote,
                 RemoteJobLoggingProcessClient logClient,
                 CancellationToken cancellationToken);
    }
}
