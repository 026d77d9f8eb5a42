/*
 * Forwards a client-streaming job log from the caller to a downstream RemoteJobLoggingProcess
 * service over the channel from channelFactory. RemoteLogging wraps the relay so that any
 * exception is logged and becomes a response with Success set to false. RemoteLogToAgent writes
 * each inbound RemoteLoggingMessage to one outbound call and stops after forwarding a Complete
 * message, when the inbound stream ends or when the request is cancelled. It then closes the
 * outbound stream and returns the downstream reply.
 */
using WelbeRia.PowerSyncPro.AgentProxy.Logging;
using WelbeRia.PowerSyncPro.Driver.Data;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using RemoteJobLoggingProcess = WelbeRia.PowerSyncPro.Driver.Data.RemoteJobLoggingProcess;

namespace WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.Process;

public class RemoteLoggingService(
ILoggerFactory loggerFactory,
IRpcChannelFactory channelFactory
) : Driver.Data.RemoteJobLoggingProcess.RemoteJobLoggingProcessBase
{
    private readonly ILogger _logger = loggerFactory.ServiceLoggerReady<RemoteLoggingService>();

    public override async Task<RemoteLoggingCompleteResponse> RemoteLogging(IAsyncStreamReader<RemoteLoggingMessage> requestStream, ServerCallContext context)
    {
        _logger.ServiceCallBegin(context);

        try
        {
            return await RemoteLogToAgent(requestStream, context);
        }
        catch (Exception ex)
        {
            _logger.ServiceError<RemoteLoggingService>(ex);

            return new RemoteLoggingCompleteResponse()
            {
                Success = false
            };
        }
    }

    /// <summary>
    /// The result is whatever the downstream service answers once its request stream is completed.
    /// Nothing here builds the response.
    /// </summary>
    private async Task<RemoteLoggingCompleteResponse> RemoteLogToAgent(IAsyncStreamReader<RemoteLoggingMessage> requestStream, ServerCallContext context)
    {
        var client = new RemoteJobLoggingProcess.RemoteJobLoggingProcessClient(channelFactory.GetChannel());

        // The forwarded call is opened without the inbound cancellation token, so cancelling the
        // caller's request only stops the loop. The outbound stream is still completed below.
        var call = client.RemoteLogging();
        while (!context.CancellationToken.IsCancellationRequested && await requestStream.MoveNext(context.CancellationToken))
        {
            call.RequestStream.WriteAsync(requestStream.Current).Wait();
            // The Complete message is written before the check, so the downstream service always
            // sees it.
            if (requestStream.Current.MessageType == RemoteLoggingMessageType.Complete)
            {
                break;
            }

            // The loop waits 100 ms after every forwarded message except Complete. For example, 10
            // messages ending in Complete add at least 9 × 100 ms = 0.9 s.
            await Task.Delay(100);
        }

        await call.RequestStream.CompleteAsync();
        _logger.LogInformation("Remote log complete");

        return await call.ResponseAsync;
    }
}
