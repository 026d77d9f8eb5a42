/*
 * Declares an asynchronous runner for the offline domain join process, given its gRPC client, a
 * job logging client and a cancellation token.
 */
using static WelbeRia.PowerSyncPro.Driver.Data.OfflineDomainJoinProcess;
using static WelbeRia.PowerSyncPro.Driver.Data.RemoteJobLoggingProcess;

namespace WelbeRia.PowerSyncPro.SyncAgent.Processors;

public interface IOfflineDomainJoinProcessRunner
{
    Task Run(OfflineDomainJoinProcessClient remote,
             RemoteJobLoggingProcessClient logClient,
             CancellationToken cancellationToken);
}
