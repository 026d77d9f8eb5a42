using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using PasswordFilter;
using Serialization;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Encryption;
using WelbeRia.PowerSyncPro.Serialization;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelbeRia.PowerSyncPro.PasswordAgent.Tests;

/// <summary>
/// The agent's services wired as Program.cs does, one session against a local server answering the
/// password stream, and a change folder written into the watched drop folder.
/// </summary>
public sealed class PasswordAgentTests : IAsyncLifetime
{
    private const long Usn = 4711;
    private static readonly Guid AgentId = Guid.NewGuid();
    private static readonly Guid ReceiverId = Guid.NewGuid();

    private readonly System.IO.DirectoryInfo _root = Directory.CreateTempSubdirectory("password-agent");
    private readonly X509Certificate2 _agentCertificate = CreateCertificate("agent");
    private readonly X509Certificate2 _serverCertificate = CreateCertificate("server");
    private readonly X509Certificate2 _receiverCertificate = CreateCertificate("receiver");
    private readonly CancellationTokenSource _session = new();
    private ServerEnd _server;
    private WebApplication _host;
    private ServiceProvider _agent;

    static PasswordAgentTests()
    {
        // as Program.cs does
        DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions.TypeInfoResolver = JsonTypeInfoResolver.Combine(AgentJsonContext.Default, new DefaultJsonTypeInfoResolver());
    }

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("WINDOWSHOST_REGISTRY_DIR", Path.Combine(_root.FullName, "registry"));
        Environment.SetEnvironmentVariable("WINDOWSHOST_DPAPI_DIR", Path.Combine(_root.FullName, "dpapi"));

        var dropFolder = Path.Combine(_root.FullName, "changes");
        _server = new ServerEnd(_serverCertificate, _agentCertificate, dropFolder);
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0, o => o.Protocols = HttpProtocols.Http2));
        builder.Services.AddGrpc();
        builder.Services.AddSingleton(_server);
        _host = builder.Build();
        _host.MapGrpcService<ServerEnd>();
        _host.MapGrpcService<LogEnd>();
        await _host.StartAsync();

        const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\WelbeRia\Password Agent";
        Registry.SetValue(key, nameof(GlobalSettings.PowerSyncProServerUrl), _host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First());
        Registry.SetValue(key, DropFolderQueue.FolderSetting, dropFolder);
    }

    public async Task DisposeAsync()
    {
        _session.Cancel();
        _agent?.Dispose();
        await _host.StopAsync();
        Environment.SetEnvironmentVariable("WINDOWSHOST_REGISTRY_DIR", null);
        Environment.SetEnvironmentVariable("WINDOWSHOST_DPAPI_DIR", null);
        _root.Delete(true);
    }

    [Fact]
    public async Task ChangeFolder_IsSentForTranslation_AndTheTranslatedHeaderSynced()
    {
        var dropFolder = StartAgent();
        var folder = WriteChange(dropFolder, Usn);

        var sync = await _server.Synced.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(RemoteAgentType.PasswordAgent, _server.Initial.AgentType);
        Assert.Equal(Usn, _server.Translated.Usn);
        Assert.Equal(_server.SentHeader, _server.Translated.HeaderData);
        Assert.Equal(ReceiverId, sync.Request.Recipient);
        Assert.Equal("req1", sync.Request.RequestId);
        Assert.Equal(_server.TranslatedHeader, sync.Request.Header.Data);
        Assert.Equal(_server.TranslatedHeader, sync.HeaderOnDisk);
        Assert.Equal(_server.Version.Version, sync.Request.HeaderVersion.Version);
        Assert.Equal(_server.Token, sync.Request.Token.Data);
        await WaitFor(() => !Directory.Exists(folder));
    }

    [Fact]
    public async Task ChangeFolder_OlderThanTheDirectory_IsDroppedUnsent()
    {
        var dropFolder = StartAgent();
        var folder = WriteChange(dropFolder, Usn - 1);

        await WaitFor(() => !Directory.Exists(folder));
        Assert.Null(_server.Translated);
    }

    private string StartAgent()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        AgentCoreServices.AddCoreServices(services);
        ServiceConfigurator.AddCommonServices(services);
        services.AddSingleton(sp => sp.GetService<IAgent>().Settings);
        ServicesRegistration.AddAgentServices(services);
        services.AddSingleton<IEntityLocator>(new DirectoryStandIn());
        var provider = _agent = services.BuildServiceProvider();

        // what registration leaves behind
        provider.GetRequiredService<IAgent>().AgentId = AgentId;
        var encryptor = provider.GetRequiredService<IAgentDataEncryptor>();
        encryptor.SetAgentCertificate(_agentCertificate);
        encryptor.SetServerCertificate(_serverCertificate);

        // as PasswordSyncWorker does once registered
        var queue = (DropFolderQueue)provider.GetRequiredService<IMessageQueue>();
        provider.GetRequiredService<IDuplexStreamHandler>().Close();
        queue.Complete();
        var connection = provider.GetRequiredService<IServerConnection>();
        _ = Task.Run(() => connection.Disconnect(_session.Token));
        return queue.Folder;
    }

    private string WriteChange(string dropFolder, long usn) => ChangeFolderWriter.WriteChange(dropFolder,
        new PasswordHeader { ObjectGuid = DirectoryStandIn.ObjectGuid.ToString(), Domain = "example.test", RequestId = "req1", Username = "alice", Usn = usn },
        "Secret-1", AgentId, _agentCertificate, _serverCertificate, new Dictionary<Guid, X509Certificate2> { [ReceiverId] = _receiverCertificate });

    private static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; !condition(); i++)
        {
            Assert.True(i < 300, "timed out");
            await Task.Delay(100);
        }
    }

    private static X509Certificate2 CreateCertificate(string name)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
        using var cert = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
    }

    /// <summary>The object's unicodePwd metadata on the domain controller: last changed at <see cref="Usn"/>.</summary>
    private sealed class DirectoryStandIn : IEntityLocator
    {
        public static readonly Guid ObjectGuid = Guid.NewGuid();

        public Lookups.LookupResult FindEntity(Guid id, string name) =>
            id == ObjectGuid && name == "unicodePwd" ? new(null, Usn) : new("unknown object", null);
    }

    public sealed record SyncSeen(SyncPasswordRequest Request, byte[] HeaderOnDisk);

    /// <summary>
    /// The server's end of the password stream: sends the other agents' keys, translates the header for one
    /// receiver and accepts the sync.
    /// </summary>
    public sealed class ServerEnd(X509Certificate2 server, X509Certificate2 agent, string dropFolder) : RemotePasswordSyncService.RemotePasswordSyncServiceBase
    {
        public AgentActiveRequest Initial { get; private set; }
        public PasswordHeaderWithUsn Translated { get; private set; }
        public byte[] SentHeader { get; private set; }
        public byte[] Token { get; private set; }
        public byte[] TranslatedHeader { get; } = RandomNumberGenerator.GetBytes(64);
        public PasswordSetHeaderVersion Version { get; } = new() { Record = Guid.NewGuid(), Version = [1, 2, 3] };
        public TaskCompletionSource<SyncSeen> Synced { get; } = new();

        public override async Task RemotePasswordStream(IAsyncStreamReader<PasswordSyncRequest> requestStream, IServerStreamWriter<PasswordSyncControlMessage> responseStream, ServerCallContext context)
        {
            await requestStream.MoveNext();
            Initial = requestStream.Current.InitialRequest;
            await responseStream.WriteAsync(new PasswordSyncControlMessage
            {
                CommandType = PasswordSyncActivityType.AgentNotifySetterCerts,
                EncryptedPayload = Seal(new AgentPublicDetailsHeader { AgentId = AgentId, OtherAgentDetails = [] })
            });

            while (await requestStream.MoveNext())
            {
                var request = requestStream.Current;
                if (request.RequestType == PasswordSyncActivityType.ProcessHeaders)
                {
                    Translated = Open<PasswordHeaderWithUsn>(request.EncryptedPayload);
                    SentHeader = File.ReadAllBytes(Directory.GetFiles(dropFolder, ".header", SearchOption.AllDirectories).Single());
                    Token = File.ReadAllBytes(Directory.GetFiles(dropFolder, ReceiverId.ToString(), SearchOption.AllDirectories).Single());
                    await Reply(responseStream, request.RequestType, new TranslateHeaderResponse
                    {
                        TranslatedHeaders = [new TranslatedPasswordHeader { ReceiverAgentId = ReceiverId, Header = new DataWithSignature { Data = TranslatedHeader, Signature = [9] }, HeaderVersion = Version }],
                        Result = TranslateHeaderResult.Success
                    });
                }
                else
                {
                    var sync = Open<SyncPasswordRequest>(request.EncryptedPayload);
                    var onDisk = Directory.GetFiles(dropFolder, ReceiverId + ".0.header", SearchOption.AllDirectories).Select(File.ReadAllBytes).FirstOrDefault();
                    await Reply(responseStream, request.RequestType, new SyncPasswordResponse { SyncPasswordResult = SyncPasswordResult.Success, RequestId = sync.RequestId });
                    Synced.TrySetResult(new SyncSeen(sync, onDisk));
                }
            }
        }

        private Task Reply<T>(IServerStreamWriter<PasswordSyncControlMessage> responseStream, PasswordSyncActivityType type, T payload) =>
            responseStream.WriteAsync(new PasswordSyncControlMessage { CommandType = type, EncryptedPayload = Seal(payload) });

        private EncyrptedDataEnvelope Seal<T>(T payload)
        {
            using var agentKey = agent.GetRSAPublicKey();
            using var serverKey = server.GetRSAPrivateKey();
            var data = EncryptionHelper.EncryptAndSignData(agentKey, serverKey, JsonSerializer.SerializeToUtf8Bytes(payload, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions), out var signature);
            return new EncyrptedDataEnvelope { Data = ByteString.CopyFrom(data), Signature = ByteString.CopyFrom(signature) };
        }

        private T Open<T>(EncyrptedDataEnvelope envelope)
        {
            using var agentKey = agent.GetRSAPublicKey();
            using var serverKey = server.GetRSAPrivateKey();
            Assert.True(EncryptionHelper.VerifyAndDecryptData(agentKey, serverKey, envelope.Data.ToByteArray(), envelope.Signature.ToByteArray(), out var plain));
            return JsonSerializer.Deserialize<T>(plain, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions);
        }
    }

    /// <summary>The server's job log: takes the agent's entries.</summary>
    public sealed class LogEnd : RemoteJobLoggingProcess.RemoteJobLoggingProcessBase
    {
        public override async Task<RemoteLoggingCompleteResponse> RemoteLogging(IAsyncStreamReader<RemoteLoggingMessage> requestStream, ServerCallContext context)
        {
            while (await requestStream.MoveNext())
            {
            }
            return new RemoteLoggingCompleteResponse { Success = true };
        }
    }
}
