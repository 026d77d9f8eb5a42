using System.Text.Json;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.GrpcClient;
using WelbeRia.PowerSyncPro.Serialization;
using WelbeRia.PowerSyncPro.SyncAgent;
using WelbeRia.PowerSyncPro.SyncAgent.Processors;

namespace ActiveDirectoryImport;

/// <summary>
/// One session with the server: opens the channel, runs the control loop until it ends, hands each
/// requested activity to its handler, and runs the real-time password, offline domain join and
/// certificate refresh loops beside it for as long as the control loop runs.
/// </summary>
internal class GrpcAgentRunner : IGrpcAgentRunner
{
    private readonly IServiceProvider serviceProvider;
    private readonly IControlLoopListener controlLoopListener;
    private readonly ILogger logger;

    public GrpcAgentRunner(ILoggerFactory loggerFactory, IServiceProvider serviceProvider, IControlLoopListener controlLoopListener)
    {
        logger = loggerFactory.CreateLogger(nameof(GrpcAgentRunner));
        this.serviceProvider = serviceProvider;
        this.controlLoopListener = controlLoopListener;
    }

    public string ServerUrl { get; private set; } = string.Empty;

    public bool Idle { get; private set; } = true;

    public void Run(string url, CancellationToken stoppingToken)
    {
        ServerUrl = url;
        using var channel = GrpcChannel.ForAddress(url);
        var logClient = new RemoteJobLoggingProcess.RemoteJobLoggingProcessClient(channel);
        var passwordSyncClient = new RemotePasswordSyncService.RemotePasswordSyncServiceClient(channel);
        var offlineDomainJoinClient = new OfflineDomainJoinProcess.OfflineDomainJoinProcessClient(channel);

        // The loops end with the control loop; the next Run starts them again.
        using var loopsTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
        var loopsToken = loopsTokenSource.Token;
        var loops = new[]
        {
            RunLoop(() => GrpcChannelMonitor.MonitorChannelStateAsync(channel, logger, loopsToken), loopsToken),
            RunLoop(() => serviceProvider.GetRequiredService<IRealTimePasswordSyncProcessor>().Run(passwordSyncClient, logClient, loopsToken), loopsToken),
            RunLoop(() => serviceProvider.GetRequiredService<IOfflineDomainJoinProcessRunner>().Run(offlineDomainJoinClient, logClient, loopsToken), loopsToken),
            RunLoop(() => serviceProvider.GetRequiredService<ISyncAgentPeriodicCertificateUpdater>().Run(passwordSyncClient, loopsToken), loopsToken),
        };

        ControlLoopListener.CommandReceivedEventHandler onCommand = (_, args) => HandleCommand(args, channel, logClient, stoppingToken);
        controlLoopListener.CommandRequestedEvent += onCommand;
        try
        {
            // Blocks until the server ends the stream; failures reach the caller as AggregateException.
            controlLoopListener.Run(new AgentControlLoop.AgentControlLoopClient(channel), stoppingToken);
        }
        finally
        {
            controlLoopListener.CommandRequestedEvent -= onCommand;
            loopsTokenSource.Cancel();
            Task.WaitAll(loops);
        }
    }

    private Task RunLoop(Func<Task> loop, CancellationToken cancellationToken) => Task.Run(async () =>
    {
        try
        {
            await loop();
        }
        catch (Exception e) when (!cancellationToken.IsCancellationRequested)
        {
            logger.LogError(e, "A background loop of the agent stopped: {Message}", e.Message);
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested)
        {
        }
    });

    private void HandleCommand(CommandReceivedEventArgs args, GrpcChannel channel,
        RemoteJobLoggingProcess.RemoteJobLoggingProcessClient logClient, CancellationToken cancellationToken)
    {
        Idle = false;
        try
        {
            // A scope per command: the handlers keep the command's state in fields, and their drivers
            // are disposed when the command is done.
            using var scope = serviceProvider.CreateScope();
            var services = scope.ServiceProvider;
            switch (args.ActivityRequested)
            {
                case ActivityType.AdImportObjects:
                    Handle(services.GetRequiredService<IImportStreamHandler>(), args, new ImportObjectsProcess.ImportObjectsProcessClient(channel), logClient, cancellationToken);
                    break;
                case ActivityType.AdRefreshSchema:
                    Handle(services.GetRequiredService<ICommandProcessor>(), args, new RefreshSchemaProcess.RefreshSchemaProcessClient(channel), logClient, cancellationToken);
                    break;
                case ActivityType.AdExportObjects:
                    Handle(services.GetRequiredService<IExportObjectsHandler>(), args, new ExportObjectsProcess.ExportObjectsProcessClient(channel), logClient, cancellationToken);
                    break;
                case ActivityType.AdImportContainers:
                    Handle(services.GetRequiredService<IImportContainersHandler>(), args, new ImportContainersProcess.ImportContainersProcessClient(channel), logClient, cancellationToken);
                    break;
                case ActivityType.AdPasswordSync:
                    Handle(services.GetRequiredService<IPasswordSyncProcessHost>(), args, new PasswordSyncProcess.PasswordSyncProcessClient(channel), logClient, cancellationToken);
                    break;
                case ActivityType.AdSidHistorySync:
                    Handle(services.GetRequiredService<ISyncStreamHandler>(), args, new SidHistorySyncProcess.SidHistorySyncProcessClient(channel), logClient, cancellationToken);
                    break;
                default:
                    logger.LogWarning("No handler for activity [{Activity}]", args.ActivityRequested);
                    break;
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Activity [{Activity}] CorrelationId [{CorrelationId}] failed", args.ActivityRequested, args.CommandCorrelationId);
        }
        finally
        {
            Idle = true;
        }
    }

    /// <summary>The command's data, when it came, is the JSON of the handler's remote data type.</summary>
    private static void Handle<TClient, TRemoteData>(ICommandHandler<TClient, TRemoteData> handler, CommandReceivedEventArgs args,
        TClient client, RemoteJobLoggingProcess.RemoteJobLoggingProcessClient logClient, CancellationToken cancellationToken)
        where TClient : ClientBase<TClient>
        where TRemoteData : class
    {
        var remoteData = args.ExtraData == null
            ? null
            : JsonSerializer.Deserialize<TRemoteData>(args.ExtraData, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);
        if (remoteData == null)
            handler.HandleCommand(args, client, logClient, cancellationToken);
        else
            handler.HandleCommand(args, client, remoteData, logClient, cancellationToken);
    }
}
