/*
 * Relays a client-streaming object import from the agent to the gRPC endpoint whose channel the
 * factory supplies. Commands are forwarded one by one in arrival order until the caller ends its
 * stream, the call is cancelled, or a message of one of three ending types arrives. The outgoing
 * stream is then closed and the remote reply is passed back unchanged. Any exception, cancellation
 * included, is logged and answered with Success false.
 */
using WelbeRia.PowerSyncPro.AgentProxy.Logging;
using WelbeRia.PowerSyncPro.Driver.Data;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.Process;

public class ImportObjectService : ImportObjectsProcess.ImportObjectsProcessBase
{
    private readonly ILogger _logger;
    private readonly IRpcChannelFactory _channelFactory;

    public ImportObjectService(ILoggerFactory loggerFactory, IRpcChannelFactory channelFactory)
    {
        _channelFactory = channelFactory;
        _logger = loggerFactory.ServiceLoggerReady<ImportObjectService>();
    }

    public override async Task<ImportObjectsCompleteResponse>
        ImportObjectsDataSend(IAsyncStreamReader<ImportObjectCommand> requestStream, ServerCallContext context)
    {
        try
        {
            _logger.ServiceCallBegin(context);

            ImportObjectsProcess.ImportObjectsProcessClient client =
                new ImportObjectsProcess.ImportObjectsProcessClient(_channelFactory.GetChannel());


            AsyncClientStreamingCall<ImportObjectCommand, ImportObjectsCompleteResponse> proxyCall =
                client.ImportObjectsDataSend(cancellationToken: context.CancellationToken);

            // Any of these types ends the import. For example, a BackupDataSourceError message is
            // forwarded and then no further commands are read, even if the agent sends more.
            List<ImportObjectsMessageType> breakTypes =
            [
                ImportObjectsMessageType.Complete,
                ImportObjectsMessageType.BackupDataSourceSuccess,
                ImportObjectsMessageType.BackupDataSourceError
            ];

            // Process incoming requests
            while (!context.CancellationToken.IsCancellationRequested && await requestStream.MoveNext())
            {
                _logger.LogDebug("Service receiving ImportObjectsCommand");

                // Each write finishes before the next read, which keeps a single write pending on
                // the outgoing stream.
                proxyCall.RequestStream.WriteAsync(requestStream.Current).Wait(context.CancellationToken);

                // The check runs after the write, so the ending message itself always reaches the
                // remote side.
                if (breakTypes.Any(x => x == requestStream.Current.MessageType))
                {
                    break;
                }
            }

            // Closing the request stream signals the end of input; the remote reply is normally
            // sent only after this.
            proxyCall.RequestStream.CompleteAsync().Wait(context.CancellationToken);

            _logger.LogInformation("Service Request Stream Complete");


            ImportObjectsCompleteResponse response = await proxyCall.ResponseAsync;

            return response;
        }
        catch (Exception e)
        {
            _logger.ServiceError<ImportObjectService>(e);
            // The caller cannot tell an exception from a remote failure, since both give Success
            // false.
            return new ImportObjectsCompleteResponse { Success = false };
        }
    }
}
