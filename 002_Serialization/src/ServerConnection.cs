using Grpc.Net.Client;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace Serialization;

/// <summary>
/// Runs one session with the server the agent registered with: opens a gRPC channel to <see cref="ServerUrl"/>
/// and hands the password stream and job log clients to the control loop. Returns when the session ends;
/// errors come out wrapped in an AggregateException.
/// </summary>
internal class ServerConnection : IServerConnection
{
    private readonly IAgentSettings _settings;
    private readonly IAsyncSender _sender;

    public ServerConnection(IAgentSettings settings, IAsyncSender sender)
    {
        _settings = settings;
        _sender = sender;
    }

    public string ServerUrl => _settings.GetValue(nameof(GlobalSettings.PowerSyncProServerUrl)) as string;

    public void Disconnect(CancellationToken cancellationToken)
    {
        using var channel = GrpcChannel.ForAddress(ServerUrl);
        _sender.SendAsync(
            new RemotePasswordSyncService.RemotePasswordSyncServiceClient(channel),
            new RemoteJobLoggingProcess.RemoteJobLoggingProcessClient(channel),
            cancellationToken).Wait();
    }
}
