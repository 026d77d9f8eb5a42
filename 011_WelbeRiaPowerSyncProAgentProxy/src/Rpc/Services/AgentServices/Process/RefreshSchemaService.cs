/*
 * Relays a client-streaming schema refresh from the caller to a downstream RefreshSchemaProcess
 * service reached through the channel from channelFactory. Each incoming RefreshSchemaCommand is
 * written to one outbound call until a SerializationComplete message has been forwarded, the
 * inbound stream ends or the request is cancelled. The outbound stream is then completed and the
 * downstream reply is returned unchanged. Any exception is logged and becomes a response with
 * Sucess set to false.
 */
using WelbeRia.PowerSyncPro.AgentProxy.Logging;
using WelbeRia.PowerSyncPro.Driver.Data;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.Process;

public class RefreshSchemaService(
    IRpcChannelFactory channelFactory,
    ILoggerFactory loggerFactory
) : RefreshSchemaProcess.RefreshSchemaProcessBase
{
    private readonly ILogger _logger = loggerFactory.ServiceLoggerReady<RefreshSchemaService>();

    public override async Task<RefreshCompleteResponse> SchemaDataSend(
        IAsyncStreamReader<RefreshSchemaCommand> requestStream,
        ServerCallContext context
    )
    {
        _logger.ServiceCallBegin(context);

        try
        {
            var client = new RefreshSchemaProcess.RefreshSchemaProcessClient(channelFactory.GetChannel());

            // The outbound call takes the inbound cancellation token, so cancelling the caller's
            // request also cancels the forwarded call.
            var call = client.SchemaDataSend(cancellationToken: context.CancellationToken);
            while (!context.CancellationToken.IsCancellationRequested && requestStream.MoveNext(context.CancellationToken).Result)
            {
                _logger.LogDebug("Writing schema data");
                call.RequestStream.WriteAsync(requestStream.Current).Wait(context.CancellationToken);
                // The SerializationComplete message has already been written when the loop stops,
                // so the downstream service receives it too. Anything after it on the inbound
                // stream is never read.
                if (requestStream.Current.MessageType == SchemaRunnerMessageType.SerializationComplete)
                {
                    break;
                }
            }

            // Completing the outbound request stream tells the downstream service that no more
            // messages follow, and ResponseAsync then yields its reply.
            call.RequestStream.CompleteAsync().Wait(context.CancellationToken);

            _logger.LogInformation("Schema data send complete");

            return await call.ResponseAsync;
        }
        catch (Exception ex)
        {
            // Cancellation is caught here as well, because Wait with a cancelled token throws
            // OperationCanceledException.
            _logger.ServiceError<RefreshSchemaService>(ex);

            return new RefreshCompleteResponse()
            {
                Sucess = false
            };
        }
    }
}
