/*
 * Declares how a command received from the server is handled, given a typed gRPC client, a job
 * logging client and a cancellation token.
 */
using static WelbeRia.PowerSyncPro.Driver.Data.RemoteJobLoggingProcess;
using WelbeRia.PowerSyncPro.SyncAgent;
using Grpc.Core;

namespace ActiveDirectoryImport;

internal interface ICommandHandler<in TClient, in TRemoteData>
    where TClient : ClientBase<TClient>
    where TRemoteData : class
{
    void HandleCommand(CommandReceivedEventArgs commandArgs,
                       TClient remoteClient,
                       RemoteJobLoggingProcessClient logClient,
                       CancellationToken cancellationToken);

    /// <summary>
    /// This overload also receives the remote data for the command; TRemoteData must be a reference
    /// type.
    /// </summary>
    void HandleCommand(CommandReceivedEventArgs commandArgs,
                       TClient remoteClient,
                       TRemoteData remoteData,
                       RemoteJobLoggingProcessClient logClient,
                       CancellationToken cancellationToken);
}
