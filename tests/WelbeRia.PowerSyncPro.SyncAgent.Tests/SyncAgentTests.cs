using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using ActiveDirectoryImport;
using EmbeddedResources;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Encryption;
using WelbeRia.PowerSyncPro.Serialization;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Model;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Pipes;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelbeRia.PowerSyncPro.SyncAgent.Tests;

/// <summary>
/// The agent as its Program composes it, with the registry, DPAPI keys and the pipe's socket file in a
/// folder of its own.
/// </summary>
public sealed class SyncAgentTests : IDisposable
{
    private readonly System.IO.DirectoryInfo _folder = Directory.CreateTempSubdirectory("syncagent");
    private readonly IHost _host;

    public SyncAgentTests()
    {
        Environment.SetEnvironmentVariable("WINDOWSHOST_REGISTRY_DIR", Path.Combine(_folder.FullName, "registry"));
        Environment.SetEnvironmentVariable("WINDOWSHOST_DPAPI_DIR", Path.Combine(_folder.FullName, "dpapi"));
        Environment.SetEnvironmentVariable("TMPDIR", _folder.FullName);
        // The domain list's key, as an installation leaves it.
        Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WelbeRia\Configuration Tool").Dispose();
        _host = Program.CreateHostBuilder([]).ConfigureServices(s => s.AddSingleton<IImportStreamHandler>(_importHandler)).Build();
    }

    private readonly RecordingImportHandler _importHandler = new();

    [Fact]
    public async Task Pipe_hands_a_client_the_stored_domains_and_stores_the_list_it_sends_back()
    {
        var storage = _host.Services.GetRequiredService<IDomainStorage>();
        storage.StoreDomainDetails([new DomainDetail("dc1.one.test", "admin") { DomainName = "one.test", Password = "secret", Port = 636, UseSsl = true }], true);
        var saved = new TaskCompletionSource();
        _host.Services.GetRequiredService<IDomainStateSavedHandler>().OnDomainStateUpdated += () => saved.TrySetResult();
        var worker = _host.Services.GetServices<IHostedService>().OfType<DomainStateSyncWorker>().Single();
        await worker.StartAsync(CancellationToken.None);
        try
        {
            var client = new PipeStateChannel();
            await client.Connect(false).WaitAsync(TimeSpan.FromSeconds(10));
            var provider = new PipeDataProvider(client);

            var received = provider.Read();
            var one = Assert.Single(received);
            Assert.Equal(("dc1.one.test", "admin", "one.test", 636, true), (one.ServerName, one.Username, one.DomainName, one.Port, one.UseSsl));
            Assert.Null(one.Password);

            provider.Write([one, new DomainDetail("dc2.two.test", "svc") { DomainName = "two.test", Password = "pw2" }]);
            await saved.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }
        finally
        {
            await worker.StopAsync(CancellationToken.None);
        }

        Assert.Equal(["one.test", "two.test"], storage.LoadDomainNames().Order());
        Assert.Equal("pw2", storage.LoadDomainDetails("two.test").Password);
        // A list read without passwords and saved back keeps the stored ones.
        Assert.Equal("secret", storage.LoadDomainDetails("one.test").Password);
    }

    [Fact]
    public async Task Runner_hands_a_started_activity_and_its_data_to_the_activity_handler()
    {
        using var serverCertificate = CreateCertificate("server");
        using var agentCertificate = CreateCertificate("agent");
        var encryptor = _host.Services.GetRequiredService<IAgentDataEncryptor>();
        encryptor.SetServerCertificate(serverCertificate);
        encryptor.SetAgentCertificate(agentCertificate);

        // What the server sends: the command's data encrypted for the agent and signed by the server.
        var remoteData = new ImportObjectsRemoteData { DirectoryName = "one.test", NextUsn = 42, IsFullImport = false };
        using var agentKey = agentCertificate.GetRSAPublicKey()!;
        using var serverKey = serverCertificate.GetRSAPrivateKey()!;
        var data = EncryptionHelper.EncryptAndSignData(agentKey, serverKey,
            JsonSerializer.SerializeToUtf8Bytes(remoteData, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions), out var signature);
        var command = new StartActivityCommand
        {
            ActivityToStart = ActivityType.AdImportObjects,
            CommandCorrelationId = "c-1",
            DirectoryId = "one.test",
            ExtraData = new EncyrptedDataEnvelope { Data = ByteString.CopyFrom(data), Signature = ByteString.CopyFrom(signature) },
        };

        await using var server = await StartServer(command);
        var url = server.Urls.Single();
        var runner = _host.Services.GetRequiredService<IGrpcAgentRunner>();
        _importHandler.Runner = runner;

        // Returns when the server ends the control loop.
        await Task.Run(() => runner.Run(url, CancellationToken.None)).WaitAsync(TimeSpan.FromSeconds(30));

        var (args, handled, idleWhileHandling) = Assert.Single(_importHandler.Calls);
        Assert.Equal((ActivityType.AdImportObjects, "c-1", "one.test"), (args.ActivityRequested, args.CommandCorrelationId, args.DirectoryName));
        Assert.Equal(("one.test", 42L, false), (handled!.DirectoryName, handled.NextUsn, handled.IsFullImport));
        Assert.False(idleWhileHandling);
        Assert.True(runner.Idle);
        Assert.Equal(url, runner.ServerUrl);
    }

    private static X509Certificate2 CreateCertificate(string name)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    public void Dispose()
    {
        _host.Dispose();
        Environment.SetEnvironmentVariable("WINDOWSHOST_REGISTRY_DIR", null);
        Environment.SetEnvironmentVariable("WINDOWSHOST_DPAPI_DIR", null);
        Environment.SetEnvironmentVariable("TMPDIR", null);
        _folder.Delete(true);
    }

    /// <summary>The import handler's place in the agent, noting what it is handed.</summary>
    private sealed class RecordingImportHandler : IImportStreamHandler
    {
        public IGrpcAgentRunner? Runner { get; set; }

        public List<(CommandReceivedEventArgs Args, ImportObjectsRemoteData? Data, bool Idle)> Calls { get; } = [];

        public void HandleCommand(CommandReceivedEventArgs commandArgs, ImportObjectsProcess.ImportObjectsProcessClient remoteClient,
            RemoteJobLoggingProcess.RemoteJobLoggingProcessClient logClient, CancellationToken cancellationToken) =>
            Calls.Add((commandArgs, null, Runner!.Idle));

        public void HandleCommand(CommandReceivedEventArgs commandArgs, ImportObjectsProcess.ImportObjectsProcessClient remoteClient,
            ImportObjectsRemoteData remoteData, RemoteJobLoggingProcess.RemoteJobLoggingProcessClient logClient, CancellationToken cancellationToken) =>
            Calls.Add((commandArgs, remoteData, Runner!.Idle));
    }

    /// <summary>A server's control loop from 005's generated base: sends its commands, then ends the stream.</summary>
    private sealed class ControlLoop(StartActivityCommand[] commands) : AgentControlLoop.AgentControlLoopBase
    {
        public override async Task AgentAvailable(AgentActiveRequest request, IServerStreamWriter<StartActivityCommand> responseStream, ServerCallContext context)
        {
            foreach (var command in commands)
            {
                await responseStream.WriteAsync(command);
            }
        }
    }

    private static async Task<WebApplication> StartServer(params StartActivityCommand[] commands)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0, o => o.Protocols = HttpProtocols.Http2));
        builder.Services.AddGrpc();
        builder.Services.AddSingleton(new ControlLoop(commands));
        var app = builder.Build();
        app.MapGrpcService<ControlLoop>();
        await app.StartAsync();
        return app;
    }
}
