/*
 * Relays a bidirectional export stream between an agent and the upstream service over the shared
 * channel. Incoming messages are skipped until one is marked IsInitialise, and that one is
 * forwarded. Each upstream response then goes back to the agent, and each response not flagged
 * ExportSendComplete is answered by forwarding the agent's next message. Finally the upstream
 * request stream is completed. Each step blocks on task results under the agent call's
 * cancellation token.
 */
using WelbeRia.PowerSyncPro.AgentProxy.Logging;
using WelbeRia.PowerSyncPro.Driver.Data;

using Grpc.Core;

namespace WelbeRia.PowerSyncPro.AgentProxy.Rpc.Services.AgentServices.Process;

public class ExportObjectService : ExportObjectsProcess.ExportObjectsProcessBase
{
	private readonly IRpcChannelFactory _channelFactory;
	private readonly ILogger _logger;

	public ExportObjectService(ILoggerFactory loggerFactory, IRpcChannelFactory channelFactory)
	{
		_logger = loggerFactory.CreateLogger(nameof(ExportObjectService));
		_channelFactory = channelFactory;
	}

	public override async Task ExportObjectDataSend(IAsyncStreamReader<ExportObjectCreatedRequest> agentRequestStream,
		IServerStreamWriter<ExportObjectCreateResponse> agentResponseStream, ServerCallContext context)
	{
		try
		{
			_logger.ServiceCallBegin(context);
			var client = new ExportObjectsProcess.ExportObjectsProcessClient(_channelFactory.GetChannel());
			// The upstream call shares the agent call's cancellation token, so cancelling the
			// agent call also cancels the upstream call.
			var processCall = client.ExportObjectDataSend(cancellationToken: context.CancellationToken);
		
			// The initial request must be sent before responses are awaited, and the request
			// stream is closed only after the response loop ends.
			SendExportObjectCreationRequest(agentRequestStream, context, processCall);
			SendExportObjectCreationResponse(agentRequestStream, agentResponseStream, context, processCall);
			SendExportObjectCreationRequestEnd(context, processCall);
			
			_logger.ServiceCallEnd(context);
		}
		catch (Exception exception)
		{
			// The exception is logged and not rethrown, so the agent call still ends without an
			// RPC error status.
			_logger.ServiceError<ExportObjectService>(exception);
		}
	}

	private void SendExportObjectCreationRequest(
		IAsyncStreamReader<ExportObjectCreatedRequest> readStream,
		ServerCallContext context,
		AsyncDuplexStreamingCall<ExportObjectCreatedRequest, ExportObjectCreateResponse> processCall)
	{
		while (!context.CancellationToken.IsCancellationRequested && readStream.MoveNext(context.CancellationToken).Result)
		{
			// Messages before the first initialise request are read and dropped; if the agent
			// stream ends first, nothing is forwarded.
			if (!readStream.Current.IsInitialise) continue;
			_logger.LogDebug("Send Export Object Created Request");
			processCall.RequestStream.WriteAsync(readStream.Current).Wait(context.CancellationToken);
			_logger.LogDebug("Export Object Created Request Send");
			break;
		}
	}

	private void SendExportObjectCreationResponse(
		IAsyncStreamReader<ExportObjectCreatedRequest> readStream,
		IServerStreamWriter<ExportObjectCreateResponse> writeStream,
		ServerCallContext context, AsyncDuplexStreamingCall<ExportObjectCreatedRequest, ExportObjectCreateResponse> processCall)
	{
		while (!context.CancellationToken.IsCancellationRequested && processCall.ResponseStream.MoveNext(context.CancellationToken).Result)
		{
			_logger.LogDebug("Received Response - Export Object Creation");
			writeStream.WriteAsync(processCall.ResponseStream.Current).Wait(context.CancellationToken);
			_logger.LogDebug("Sent Response - Export Object Creation");
			
			// The completion flag is checked after relaying, so the final response still reaches
			// the agent.
			if (processCall.ResponseStream.Current.ExportSendComplete)
			{
				_logger.LogDebug("Export Sent Complete");
				return;
			}
			// One agent message is forwarded for each non-final response. If the agent stream has
			// already ended, nothing is sent and the loop keeps reading upstream responses.
			SendContinuedExportObjectCreationRequest(readStream, context, processCall);
		}
	}

	private void SendContinuedExportObjectCreationRequest(
		IAsyncStreamReader<ExportObjectCreatedRequest> readStream,
		ServerCallContext context,
		AsyncDuplexStreamingCall<ExportObjectCreatedRequest,
		ExportObjectCreateResponse> processCall)
	{
		if (context.CancellationToken.IsCancellationRequested) return;
		if (!readStream.MoveNext(context.CancellationToken).Result) return;
		_logger.LogDebug("Send Export Object Created Continued Request");
		processCall.RequestStream.WriteAsync(readStream.Current).Wait(context.CancellationToken);
	}

	private void SendExportObjectCreationRequestEnd(
		ServerCallContext context, 
		AsyncDuplexStreamingCall<ExportObjectCreatedRequest, ExportObjectCreateResponse> processCall)
	{
		// Also runs when the response loop stops because of cancellation or because the upstream
		// stream ended.
		processCall.RequestStream.CompleteAsync().Wait(context.CancellationToken);
		_logger.LogDebug("Export Creation End");
	}
}
