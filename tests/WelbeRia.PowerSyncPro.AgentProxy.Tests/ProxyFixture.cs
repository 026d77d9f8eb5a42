using System.Net;
using System.Net.Sockets;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.AgentProxy.Tests;

/// <summary>
/// A local server standing at RESTURL (HTTP/1.1, echoes what arrives) and at HOSTURL (HTTP/2 gRPC),
/// and the proxy itself started through Program.Main on free 127.0.0.1 ports.
/// </summary>
public sealed class ProxyFixture : IAsyncLifetime
{
    private WebApplication _server;

    public int GrpcPort { get; } = FreePort();

    public int RestPort { get; } = FreePort();

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(IPAddress.Loopback, 0, o => o.Protocols = HttpProtocols.Http1);
            kestrel.Listen(IPAddress.Loopback, 0, o => o.Protocols = HttpProtocols.Http2);
        });
        builder.Services.AddGrpc();
        _server = builder.Build();
        _server.MapPost("/Agent/{**rest}", async context =>
        {
            var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            await context.Response.WriteAsync($"{context.Request.Path}|{body}|{context.Request.Headers["X-Forwarded-Host"]}");
        });
        _server.MapGrpcService<PasswordSyncServer>();
        await _server.StartAsync();
        var addresses = _server.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
            .Features.Get<IServerAddressesFeature>()!.Addresses.ToArray();

        Environment.SetEnvironmentVariable("WINDOWSHOST_REGISTRY_DIR", Directory.CreateTempSubdirectory("agentproxy-registry").FullName);
        const string key = @"HKEY_LOCAL_MACHINE\Software\WelbeRia\Remote Agent Proxy";
        Registry.SetValue(key, "RESTURL", addresses[0]);
        Registry.SetValue(key, "HOSTURL", addresses[1]);

        new Thread(() => Program.Main([
            $"--Kestrel:Endpoints:Grpc:Url=http://127.0.0.1:{GrpcPort}",
            $"--Kestrel:Endpoints:Rest:Url=http://127.0.0.1:{RestPort}",
        ])) { IsBackground = true }.Start();

        for (var attempt = 0; ; attempt++)
        {
            try
            {
                using var client = new TcpClient();
                await client.ConnectAsync(IPAddress.Loopback, RestPort);
                return;
            }
            catch (SocketException) when (attempt < 100)
            {
                await Task.Delay(200);
            }
        }
    }

    public Task DisposeAsync() => _server.StopAsync();

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The server's side of the real-time password sync stream: one command for the agent's first
    /// message, one more carrying the agent's answer back, then the end of the stream.
    /// </summary>
    private sealed class PasswordSyncServer : RemotePasswordSyncService.RemotePasswordSyncServiceBase
    {
        public override async Task PasswordSyncStream(IAsyncStreamReader<PasswordSyncResultMessage> requestStream,
            IServerStreamWriter<PasswordSyncCommand> responseStream, ServerCallContext context)
        {
            for (var turn = 0; turn < 2 && await requestStream.MoveNext(); turn++)
            {
                var message = requestStream.Current;
                var id = message.InitialRequest?.ComputerName ?? message.EncryptedPayload.CommandCorrelationId;
                await responseStream.WriteAsync(new PasswordSyncCommand
                {
                    EncryptedPayload = new EncyrptedDataEnvelope { CommandCorrelationId = "server:" + id },
                });
            }
        }
    }
}
