using WelbeRia.PowerSyncPro.AgentProxy.Logging;
using WelbeRia.PowerSyncPro.Driver.Data;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.Process;

public class RemotePasswordSyncService : Driver.Data.RemotePasswordSyncService.RemotePasswordSyncServiceBase
{
    private readonly ILogger _logger;
    private readonly IRpcChannelFactory _channelFactory;

    public RemotePasswordSyncService(ILoggerFactory loggerFactory, IRpcChannelFactory channelFactory)
    {
        _channelFactory = channelFactory;
        _logger = loggerFactory.ServiceLoggerReady<RemotePasswordSyncService>();
    }

    public override async Task RemotePasswordStream(IAsyncStreamReader<PasswordSyncRequest> agentRequestStream,
        IServerStreamWriter<PasswordSyncControlMessage> agentResponseStream, ServerCallContext context)
    {
        try
        {
            _logger.ServiceCallBegin(context);
            using var call = CreateClient().RemotePasswordStream(cancellationToken: context.CancellationToken);
            await Relay(agentRequestStream, agentResponseStream, context, call);
            _logger.ServiceCallEnd(context);
        }
        catch (Exception ex)
        {
            _logger.ServiceError<RemotePasswordSyncService>(ex);
        }
    }

    public override async Task PasswordSyncStream(IAsyncStreamReader<PasswordSyncResultMessage> agentRequestStream,
        IServerStreamWriter<PasswordSyncCommand> agentResponseStream, ServerCallContext context)
    {
        try
        {
            _logger.ServiceCallBegin(context);
            using var call = CreateClient().PasswordSyncStream(cancellationToken: context.CancellationToken);
            await Relay(agentRequestStream, agentResponseStream, context, call);
            _logger.ServiceCallEnd(context);
        }
        catch (Exception ex)
        {
            _logger.ServiceError<RemotePasswordSyncService>(ex);
        }
    }

    public override async Task<RelatedAgentResponseMessage> GetRelatedAgents(RelatedAgentRequestMessage request, ServerCallContext context)
    {
        try
        {
            _logger.ServiceCallBegin(context);
            var response = await CreateClient().GetRelatedAgentsAsync(request, cancellationToken: context.CancellationToken);
            _logger.ServiceCallEnd(context);
            return response;
        }
        catch (Exception ex)
        {
            _logger.ServiceError<RemotePasswordSyncService>(ex);
            throw;
        }
    }

    private Driver.Data.RemotePasswordSyncService.RemotePasswordSyncServiceClient CreateClient() =>
        new Driver.Data.RemotePasswordSyncService.RemotePasswordSyncServiceClient(_channelFactory.GetChannel());

    // Agent messages go to the server while the server's messages come back, each as it arrives:
    // these streams run as long as the agent is connected, with no fixed turn order.
    private async Task Relay<TRequest, TResponse>(IAsyncStreamReader<TRequest> agentRequestStream,
        IServerStreamWriter<TResponse> agentResponseStream, ServerCallContext context,
        AsyncDuplexStreamingCall<TRequest, TResponse> call)
    {
        using var relayEnded = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken);
        var requests = RelayRequests(agentRequestStream, call, relayEnded.Token);
        try
        {
            while (await call.ResponseStream.MoveNext(context.CancellationToken))
            {
                _logger.LogDebug("Send Response");
                await agentResponseStream.WriteAsync(call.ResponseStream.Current, context.CancellationToken);
            }
        }
        finally
        {
            // The server has ended the stream, so the agent's further messages have nowhere to go.
            relayEnded.Cancel();
            await requests;
        }
    }

    private async Task RelayRequests<TRequest, TResponse>(IAsyncStreamReader<TRequest> agentRequestStream,
        AsyncDuplexStreamingCall<TRequest, TResponse> call, CancellationToken cancellationToken)
    {
        try
        {
            while (await agentRequestStream.MoveNext(cancellationToken))
            {
                _logger.LogDebug("Get Request");
                await call.RequestStream.WriteAsync(agentRequestStream.Current, cancellationToken);
            }

            await call.RequestStream.CompleteAsync();
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested)
        {
        }
    }
}
