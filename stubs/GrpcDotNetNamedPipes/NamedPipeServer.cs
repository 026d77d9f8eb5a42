// Stand-in for GrpcDotNetNamedPipes.NamedPipeServer and NamedPipeServerOptions (the library is not
// served): hosts gRPC services on a local pipe, which on Linux is a Unix domain socket (PipePath)
// served by Grpc.Core. Pipe ACLs have no meaning there and are not applied.
using System.IO.Pipes;
using Grpc.Core;

namespace GrpcDotNetNamedPipes;

public class NamedPipeServerOptions
{
    public bool CurrentUserOnly { get; set; }
    public PipeSecurity? PipeSecurity { get; set; }
}

public class NamedPipeServer
{
    private readonly Server _server;
    private readonly Binder _binder = new();

    public NamedPipeServer(string pipeName, NamedPipeServerOptions options)
    {
        _server = new Server();
        _server.Ports.Add(new ServerPort(PipePath.Address(pipeName), PipePath.Port, ServerCredentials.Insecure));
    }

    public ServiceBinderBase ServiceBinder => _binder;

    public void Start()
    {
        _server.Services.Add(_binder.Builder.Build());
        _server.Start();
    }

    public void Kill() => _server.KillAsync().Wait();

    private sealed class Binder : ServiceBinderBase
    {
        public readonly ServerServiceDefinition.Builder Builder = ServerServiceDefinition.CreateBuilder();

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse> handler)
            => Builder.AddMethod(method, handler);

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ServerStreamingServerMethod<TRequest, TResponse> handler)
            => Builder.AddMethod(method, handler);

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ClientStreamingServerMethod<TRequest, TResponse> handler)
            => Builder.AddMethod(method, handler);

        public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, DuplexStreamingServerMethod<TRequest, TResponse> handler)
            => Builder.AddMethod(method, handler);
    }
}
