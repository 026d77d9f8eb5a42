/*
 * Relays the agent-available server stream. The incoming request is forwarded to an upstream
 * service of the same contract over a channel from the factory, and each command that comes back
 * is written to the calling agent. Relaying stops when upstream ends its stream or the caller
 * cancels. Failures are logged and not rethrown, so the call ends normally for the caller.
 */
using WelbeRia.PowerSyncPro.AgentProxy.Logging;
using WelbeRia.PowerSyncPro.Driver.Data;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using static WelbeRia.PowerSyncPro.Driver.Data.AgentControlLoop;

namespace WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.Control
{
    public class AgentControlLoopService : AgentControlLoopBase
    {
        private readonly ILogger _logger;
        private readonly IRpcChannelFactory _channelFactory;

        public AgentControlLoopService(ILoggerFactory loggerFactory, IRpcChannelFactory channelFactory)
        {
            _channelFactory = channelFactory;
            _logger = loggerFactory.ServiceLoggerReady<AgentControlLoopService>();
        }

        public override async Task AgentAvailable(
            AgentActiveRequest request,
            IServerStreamWriter<StartActivityCommand> responseStream,
            ServerCallContext context)
        {
            try
            {
                _logger.ServiceCallBegin(context);
                var client = new AgentControlLoopClient(_channelFactory.GetChannel());
                // The caller's cancellation token is handed to the upstream call, so cancelling
                // the incoming call also cancels the forwarded one.
                var call = client.AgentAvailable(request, cancellationToken: context.CancellationToken);

                // MoveNext returning false means upstream has finished its stream, which ends the
                // relay.
                while (!context.CancellationToken.IsCancellationRequested && await call.ResponseStream.MoveNext(context.CancellationToken))
                {
                    await responseStream.WriteAsync(call.ResponseStream.Current);
                    // After each relayed command, the loop waits 100 ms before reading the next
                    // one.
                    await Task.Delay(100);
                }
            }
            catch (Exception ex)
            {
                _logger.ServiceError<AgentControlLoopService>(ex);
            }
        }
    }
}
