/*
 * Proxies a duplex password-sync call between the agent and the gRPC endpoint whose channel the
 * factory supplies. The three steps run in order and block on each read and write. First, requests
 * are read until one marked IsInitialise arrives, and only that one is forwarded. Next, remote
 * responses are relayed back to the agent, and after each response that is not final, at most one
 * more agent request is forwarded. Last, the outgoing request stream is closed. Exceptions are
 * logged and swallowed, so the agent's call still ends normally.
 */
using WelbeRia.PowerSyncPro.AgentProxy.Logging;
using WelbeRia.PowerSyncPro.Driver.Data;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.Process;

public class PasswordSyncService : PasswordSyncProcess.PasswordSyncProcessBase
{
    private readonly ILogger _logger;
    private readonly IRpcChannelFactory _channelFactory;

    public PasswordSyncService(ILoggerFactory loggerFactory, IRpcChannelFactory channelFactory)
    {
        _channelFactory = channelFactory;
        _logger = loggerFactory.ServiceLoggerReady<PasswordSyncService>();
    }

    public override async Task PasswordSyncDataSend(IAsyncStreamReader<PasswordSyncCreatedRequest> agentRequestStream,
        IServerStreamWriter<PasswordSyncResponse> agentResponseStream, ServerCallContext context)
    {
        try
        {
            _logger.ServiceCallBegin(context);

            PasswordSyncProcess.PasswordSyncProcessClient client =
                new PasswordSyncProcess.PasswordSyncProcessClient(_channelFactory.GetChannel());

            AsyncDuplexStreamingCall<PasswordSyncCreatedRequest, PasswordSyncResponse> proxyCall =
                client.PasswordSyncDataSend(cancellationToken: context.CancellationToken);

            // Must run first, because the remote side only starts responding after it receives the
            // initialise message.
            Request(agentRequestStream, context, proxyCall);
            // Response and request forwarding share this one loop, so requests after the
            // initialise one move only in step with responses.
            Response(agentRequestStream, agentResponseStream, context, proxyCall);
            // Closing is reached only after a SendComplete response, after cancellation, or after
            // the remote response stream ends.
            CompleteRequest(context, proxyCall);

            _logger.ServiceCallEnd(context);
        }
        catch (Exception e)
        {
            _logger.ServiceError<PasswordSyncService>(e);
        }
    }

    private void Request(IAsyncStreamReader<PasswordSyncCreatedRequest> agentRequestStream,
        ServerCallContext context, AsyncDuplexStreamingCall<PasswordSyncCreatedRequest, PasswordSyncResponse> proxyCall)
    {
        // Process incoming requests
        while (!context.CancellationToken.IsCancellationRequested && agentRequestStream.MoveNext(context.CancellationToken).Result)
        {
            // Messages read before the initialise one are not forwarded.
            if (agentRequestStream.Current.IsInitialise)
            {
                _logger.LogDebug("Agent Service receiving PasswordSyncCreatedRequestProto IsInitialise");
                proxyCall.RequestStream.WriteAsync(agentRequestStream.Current).Wait(context.CancellationToken);
                _logger.LogDebug("Agent Service sending PasswordSyncCreatedRequestProto IsInitialise");
                break;
            }
        }
    }

    /// <summary>
    /// Example: after the initialise message, the remote side sends R1 without SendComplete. R1
    /// goes to the agent, and the agent's next request M2 is forwarded. R2 then arrives with
    /// SendComplete, is relayed, and the loop stops.
    /// </summary>
    private void Response(IAsyncStreamReader<PasswordSyncCreatedRequest?> agentRequestStream,
        IServerStreamWriter<PasswordSyncResponse> agentResponseStream, ServerCallContext context,
        AsyncDuplexStreamingCall<PasswordSyncCreatedRequest, PasswordSyncResponse> proxyCall)
    {
        while (!context.CancellationToken.IsCancellationRequested && proxyCall.ResponseStream.MoveNext(context.CancellationToken).Result)
        {
            _logger.LogDebug("Agent Service receiving ColumnDataCreatedGetResponse");

            agentResponseStream.WriteAsync(proxyCall.ResponseStream.Current).Wait(context.CancellationToken);

            _logger.LogDebug("Agent Service sending ColumnDataCreatedGetResponse");

            // The final response is written to the agent before the loop ends.
            if (proxyCall.ResponseStream.Current.SendComplete)
            {
                _logger.LogDebug("Agent Service return ColumnDataCreatedGetResponse IsComplete");
                break;
            }

            // Request stream could be complete so have added to following process to ensure response is completed
            LastRequest(agentRequestStream, context, proxyCall);
        }
    }

    /// <summary>
    /// Reads at most one request. If the agent has already ended its stream, MoveNext returns false
    /// and nothing is written, but the response loop keeps reading.
    /// </summary>
    private void LastRequest(IAsyncStreamReader<PasswordSyncCreatedRequest?> agentRequestStream,
        ServerCallContext context, AsyncDuplexStreamingCall<PasswordSyncCreatedRequest, PasswordSyncResponse> proxyCall)
    {
        if (!context.CancellationToken.IsCancellationRequested)
        {
            if (agentRequestStream.MoveNext(context.CancellationToken).Result)
            {
                _logger.LogDebug("Agent Service receiving PasswordSyncCreatedRequestProto IsComplete");

                proxyCall.RequestStream.WriteAsync(agentRequestStream.Current).Wait(context.CancellationToken);
            }
        }
    }

    /// <summary>
    /// Closing the outgoing request stream tells the remote side no more requests will come. A
    /// cancelled token makes Wait throw, and the caller's catch block handles that.
    /// </summary>
    private void CompleteRequest(ServerCallContext context,
        AsyncDuplexStreamingCall<PasswordSyncCreatedRequest, PasswordSyncResponse> proxyCall)
    {
        // Add send complete request
        proxyCall.RequestStream.CompleteAsync().Wait(context.CancellationToken);

        _logger.LogDebug("Service Request and Response Complete");
    }
}
