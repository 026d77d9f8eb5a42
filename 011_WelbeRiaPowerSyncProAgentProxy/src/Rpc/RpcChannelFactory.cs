/*
 * Lazily builds one gRPC channel to the configured PspUrl and returns that same channel on every
 * later call. The channel uses a socket handler set up for long-lived HTTP/2 streams and takes its
 * maximum receive size from the gRPC options.
 */
using WelbeRia.PowerSyncPro.AgentProxy.Configuration;

using Grpc.Net.Client;

using Microsoft.Extensions.Options;

namespace WelbeRia.PowerSyncPro.AgentProxy.Rpc;

public class RpcChannelFactory : IRpcChannelFactory 
{
	private readonly IConfigurationProvider _configurationProvider;
	private readonly GrpcOptions            _grpcOptions;
	private          GrpcChannel?           _channel;
	
	public RpcChannelFactory(IConfigurationProvider configurationProvider, IOptions<GrpcOptions> grpcOptions)
	{
		_configurationProvider = configurationProvider;
		_grpcOptions           = grpcOptions.Value;
	}

	public GrpcChannel GetChannel()
	{
		// PspUrl is read only on the first call, so the cached channel keeps the address it was
		// built with.
		_channel ??= GrpcChannel.ForAddress( _configurationProvider.PspUrl, GetGrpcChannelOptions());
		return _channel;
	}

	private GrpcChannelOptions GetGrpcChannelOptions()
	{
		// Keepalive pings go out only while requests are active: after 60 seconds without
		// activity, with 30 seconds to get an answer. Idle pooled connections never time out, and
		// multiple HTTP/2 connections lift the per-connection stream limit.
		return  new GrpcChannelOptions
		{
			HttpHandler = new SocketsHttpHandler
			{
				KeepAlivePingPolicy          = HttpKeepAlivePingPolicy.WithActiveRequests,
				PooledConnectionIdleTimeout  = Timeout.InfiniteTimeSpan,
				KeepAlivePingDelay           = TimeSpan.FromSeconds( 60 ),
				KeepAlivePingTimeout         = TimeSpan.FromSeconds( 30 ),
				ResponseDrainTimeout         = Timeout.InfiniteTimeSpan,
				EnableMultipleHttp2Connections = true
			},
			MaxReceiveMessageSize = _grpcOptions.MaxReceiveMessageSize
		};
	}
}
