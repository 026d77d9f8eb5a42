/*
 * Proxies a two-way SID history sync between a calling agent and an upstream service reached
 * through the channel factory. After the upstream call opens, the steps run in a fixed order.
 * Agent messages are read until one marked as initialise, which is forwarded. Then the proxy
 * alternates between relaying one upstream response back and forwarding one agent request, until a
 * response is flagged as send complete. Finally the upstream request stream is closed. Each step
 * waits on its asynchronous calls before going on, and any exception is logged rather than
 * returned to the caller.
 */
using WelbeRia.PowerSyncPro.AgentProxy.Logging;
using WelbeRia.PowerSyncPro.Driver.Data;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using static WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncProcess;

namespace WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.Process;

public class RemoteSidHistoryService : SidHistorySyncProcessBase
{
    private readonly ILogger _logger;
    private readonly IRpcChannelFactory _channelFactory;

    public RemoteSidHistoryService(ILoggerFactory loggerFactory, IRpcChannelFactory channelFactory)
    {
        _channelFactory = channelFactory;
        _logger = loggerFactory.ServiceLoggerReady<RemoteSidHistoryService>();
    }

    public override async Task SidHistorySyncDataSend(
        IAsyncStreamReader<SidHistorySyncCreatedRequest> agentRequestStream,
        IServerStreamWriter<SidHistorySyncResponse> agentResponseStream,
        ServerCallContext context)
    {
        try
        {
            _logger.ServiceCallBegin(context);
            var client = new SidHistorySyncProcessClient(_channelFactory.GetChannel());

            var call = client.SidHistorySyncDataSend(cancellationToken: context.CancellationToken);

            // Upstream receives nothing from the agent before the initialise message, so this step
            // must come first.
            WaitForInitialise(agentRequestStream, context, call);
            RelayResponses(agentRequestStream, agentResponseStream, context, call);
            CompleteRequests(context, call);

            _logger.ServiceCallEnd(context);
        }
        catch (Exception ex)
        {
            _logger.ServiceError<RemoteSidHistoryService>(ex);
        }
    }

    /// <summary>
    /// Agent messages read before the initialise one are consumed and dropped. If the agent stream
    /// ends or the call is cancelled first, the method returns without forwarding anything, and the
    /// later steps still run.
    /// </summary>
    private void WaitForInitialise(
        IAsyncStreamReader<SidHistorySyncCreatedRequest> agentRequestStream,
        ServerCallContext context,
        AsyncDuplexStreamingCall<SidHistorySyncCreatedRequest, SidHistorySyncResponse> call)
    {
        while (!context.CancellationToken.IsCancellationRequested &&
               agentRequestStream.MoveNext(context.CancellationToken).Result)
        {
            if(agentRequestStream.Current.IsInitialise)
            {
                _logger.LogDebug("Sid History Process client initialisation");
                call.RequestStream.WriteAsync(agentRequestStream.Current).Wait(context.CancellationToken);
                _logger.LogDebug("Sid History Process client initialisation done");
                return;
            }
        }
    }

    /// <summary>
    /// Each upstream response is written to the agent, and then one agent request is forwarded.
    /// Requests and responses therefore advance one for one.
    /// </summary>
    private void RelayResponses(
        IAsyncStreamReader<SidHistorySyncCreatedRequest> agentRequestStream,
        IServerStreamWriter<SidHistorySyncResponse> agentResponseStream,
        ServerCallContext context,
        AsyncDuplexStreamingCall<SidHistorySyncCreatedRequest, SidHistorySyncResponse> call)
    {
        while (!context.CancellationToken.IsCancellationRequested &&
               call.ResponseStream.MoveNext(context.CancellationToken).Result)
        {
            _logger.LogDebug("Sid History Process Send");
            agentResponseStream.WriteAsync(call.ResponseStream.Current).Wait(context.CancellationToken);

            // The send-complete response has already been passed to the agent when the loop stops
            // here.
            if(call.ResponseStream.Current.SendComplete)
            {
                _logger.LogDebug("Sid History Process Send Complete");
                return;
            }

            RelayNextRequest(agentRequestStream, context, call);
        }
    }

    /// <summary>
    /// Forwards at most one agent request. If the agent stream has ended, nothing is sent and the
    /// relay loop goes on to wait for the next upstream response.
    /// </summary>
    private void RelayNextRequest(
        IAsyncStreamReader<SidHistorySyncCreatedRequest> agentRequestStream,
        ServerCallContext context,
        AsyncDuplexStreamingCall<SidHistorySyncCreatedRequest, SidHistorySyncResponse> call)
    {
        if (!context.CancellationToken.IsCancellationRequested && agentRequestStream.MoveNext(context.CancellationToken).Result)
        {
            _logger.LogDebug("Sid History Process Complete");
            call.RequestStream.WriteAsync(agentRequestStream.Current).Wait(context.CancellationToken);
        }
    }

    private void CompleteRequests(
        ServerCallContext context,
        AsyncDuplexStreamingCall<SidHistorySyncCreatedRequest, SidHistorySyncResponse> call)
    {
        // Completing the request stream tells upstream that no more requests will follow. It runs
        // whichever way the relay ended.
        call.RequestStream.CompleteAsync().Wait(context.CancellationToken);
        _logger.LogDebug("Sid History Process client done");
    }
}
