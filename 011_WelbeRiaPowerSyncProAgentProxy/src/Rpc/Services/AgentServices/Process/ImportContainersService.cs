/*
 * Relays a client-streaming container import from the agent to the gRPC endpoint whose channel the
 * factory supplies. Each incoming command is forwarded in arrival order. Forwarding stops when the
 * caller ends its stream, the call is cancelled, or a Complete message arrives. The outgoing
 * stream is then closed and the remote reply is returned unchanged; any exception is logged and
 * turned into a reply with Success false.
 */
using WelbeRia.PowerSyncPro.AgentProxy.Logging;
using WelbeRia.PowerSyncPro.Driver.Data;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.Process;

public class ImportContainersService : ImportContainersProcess.ImportContainersProcessBase
{
    private readonly ILogger _logger;
    private readonly IRpcChannelFactory _channelFactory;

    public ImportContainersService(ILoggerFactory loggerFactory, IRpcChannelFactory channelFactory)
    {
        _channelFactory = channelFactory;
        _logger = loggerFactory.ServiceLoggerReady<ImportContainersService>();
    }

    public override async Task<ImportContainersCompleteResponse>
        ImportContainersDataSend(IAsyncStreamReader<ImportContainersCommand?> requestStream, ServerCallContext context)
    {
        try
        {
            _logger.ServiceCallBegin(context);

            ImportContainersProcess.ImportContainersProcessClient client =
                new ImportContainersProcess.ImportContainersProcessClient(_channelFactory.GetChannel());

            // The outgoing call shares the incoming call's cancellation token, so cancelling the
            // agent's call also cancels the forwarded one.
            AsyncClientStreamingCall<ImportContainersCommand, ImportContainersCompleteResponse>
                proxyCall = client.ImportContainersDataSend(cancellationToken: context.CancellationToken);

            // Process incoming requests
            while (!context.CancellationToken.IsCancellationRequested && await requestStream.MoveNext())
            {
                _logger.LogDebug("Service receiving ImportContainersCommand");

                // The write is waited on before the next message is read, so only one write is
                // pending on the outgoing stream at a time.
                proxyCall.RequestStream.WriteAsync(requestStream.Current).Wait(context.CancellationToken);

                // The Complete message is forwarded before the loop stops, so the remote side
                // still receives it.
                if (requestStream.Current.MessageType == ImportContainersMessageType.Complete)
                {
                    break;
                }
            }

            // The outgoing request stream must be closed before the response is awaited, because a
            // client-streaming server usually replies only once its request stream has ended.
            proxyCall.RequestStream.CompleteAsync().Wait(context.CancellationToken);

            _logger.LogInformation("Service Request Stream Complete");

            ImportContainersCompleteResponse response = await proxyCall.ResponseAsync;

            return response;
        }
        catch (Exception e)
        {
            _logger.ServiceError<ImportContainersService>(e);
            // A cancelled Wait throws OperationCanceledException, so cancellation also ends here
            // with Success false.
            return new ImportContainersCompleteResponse { Success = false };
        }
    }
}
