// Stand-in for GrpcDotNetNamedPipes.NamedPipeChannel (the library is not served): the client end of
// gRPC over a local pipe. On Linux a pipe is a Unix domain socket, so the calls go through
// Grpc.Core's channel to the socket that NamedPipeServer listens on (PipePath).
using Grpc.Core;

namespace GrpcDotNetNamedPipes;

public class NamedPipeChannel : CallInvoker
{
    private readonly CallInvoker _invoker;

    // serverName is "." at every caller: a pipe on this machine.
    public NamedPipeChannel(string serverName, string pipeName)
    {
        _invoker = new Channel("unix:" + PipePath.Socket(pipeName), ChannelCredentials.Insecure).CreateCallInvoker();
    }

    public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request)
        => _invoker.BlockingUnaryCall(method, host, options, request);

    public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request)
        => _invoker.AsyncUnaryCall(method, host, options, request);

    public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request)
        => _invoker.AsyncServerStreamingCall(method, host, options, request);

    public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options)
        => _invoker.AsyncClientStreamingCall(method, host, options);

    public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options)
        => _invoker.AsyncDuplexStreamingCall(method, host, options);
}
