/*
 * Relays an offline domain join exchange between a connected agent and the driver service over two
 * bidirectional gRPC streams. Each agent call opens its own driver stream on a channel from the
 * factory and forwards the agent's first message that carries an initial request. It then
 * alternates: each command from the driver goes to the agent, and the agent's next message goes
 * back to the driver. The exchange ends when either stream ends or the call is cancelled, and
 * failures are logged on the server only.
 */
using WelbeRia.PowerSyncPro.AgentProxy.Logging;
using WelbeRia.PowerSyncPro.Driver.Data;

using Grpc.Core;

using Microsoft.Extensions.Logging;

using System.Collections.Concurrent;

using static WelbeRia.PowerSyncPro.Driver.Data.OfflineDomainJoinProcess;

namespace WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.OfflineDomainJoin;

#pragma warning disable IDE0052

public class OfflineDomainJoinService : OfflineDomainJoinProcessBase
{
	private readonly ILogger m_Logger;
	private readonly IRpcChannelFactory m_ChannelFactory;

	public OfflineDomainJoinService(ILoggerFactory loggerFactory, IRpcChannelFactory channelFactory) : base()
	{
		m_ChannelFactory = channelFactory;
		m_Logger = loggerFactory.ServiceLoggerReady<OfflineDomainJoinService>();
	}

	public override async Task OfflineDomainJoinStream(IAsyncStreamReader<OfflineDomainJoinResultMessage> agentRequestStream, IServerStreamWriter<OfflineDomainJoinCommand> agentResponseStream, ServerCallContext context)
	{
		var cancellationToken = context.CancellationToken;

		try
		{
			m_Logger.ServiceCallBegin(context);

			// get service
			var driverServiceClient = new OfflineDomainJoinProcessClient(m_ChannelFactory.GetChannel());

			// cross call driver
			var call = driverServiceClient.OfflineDomainJoinStream(cancellationToken: cancellationToken);

			// Order matters: the driver receives the initial request before any of its commands
			// are read.
			GetRequest(agentRequestStream, context, call);
			SendResponse(agentRequestStream, agentResponseStream, context, call);

			m_Logger.ServiceCallEnd(context);
		}
		catch (Exception ex)
		{
			//we capture exceptions and log them server side only. We do not send them to the agent to stop leaking
			m_Logger.ServiceError<OfflineDomainJoinService>(ex);
		}
	}

	private void GetRequest(IAsyncStreamReader<OfflineDomainJoinResultMessage> agentRequestStream, ServerCallContext context, AsyncDuplexStreamingCall<OfflineDomainJoinResultMessage, OfflineDomainJoinCommand> call)
	{
		var cancellationToken = context.CancellationToken;

		// Messages without an initial request are dropped. If the agent stream ends first, nothing
		// is sent and the relay loop starts anyway.
		while (!cancellationToken.IsCancellationRequested && agentRequestStream.MoveNext(context.CancellationToken).Result)
			if (agentRequestStream.Current.InitialRequest is not null)
			{
				m_Logger.LogDebug("Get Request");

				//driver request stream
				call.RequestStream.WriteAsync(agentRequestStream.Current).Wait(cancellationToken);
				m_Logger.LogDebug("Finished Request");
				return;
			}
	}

	private void SendResponse(IAsyncStreamReader<OfflineDomainJoinResultMessage> agentRequestStream, IServerStreamWriter<OfflineDomainJoinCommand> agentResponseStream, ServerCallContext context, AsyncDuplexStreamingCall<OfflineDomainJoinResultMessage, OfflineDomainJoinCommand> call)
	{
		var cancellationToken = context.CancellationToken;

		//domain join stream - process responses as they arrive
		while (!cancellationToken.IsCancellationRequested && call.ResponseStream.MoveNext(context.CancellationToken).Result)
		{
			m_Logger.LogDebug("Send Response");
			agentResponseStream.WriteAsync(call.ResponseStream.Current).Wait(cancellationToken);
			m_Logger.LogDebug("Finished Response");

			//tell domain join we are ready for more
			if (!cancellationToken.IsCancellationRequested && agentRequestStream.MoveNext(context.CancellationToken).Result)
			{
				m_Logger.LogDebug("Get Request");
				call.RequestStream.WriteAsync(agentRequestStream.Current).Wait(cancellationToken);
				m_Logger.LogDebug("Finished Request");
			}
		}
	}
}
