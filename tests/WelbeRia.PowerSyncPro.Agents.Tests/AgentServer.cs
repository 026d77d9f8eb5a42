using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Encryption;
using WelbeRia.PowerSyncPro.Serialization;

namespace WelbeRia.PowerSyncPro.Agents.Tests;

/// <summary>
/// Answers POST /Agent/Register (both handshake steps) and /Agent/Deregister on 127.0.0.1 the way
/// the server's AgentController does, with its own certificate and a pre-shared key.
/// </summary>
public sealed class AgentServer : IDisposable
{
    private static readonly JsonSerializerOptions Json = DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions;
    private readonly HttpListener _listener = new();
    private readonly X509Certificate2 _certificate;
    private X509Certificate2? _agentCertificate;

    public AgentServer(X509Certificate2 certificate)
    {
        _certificate = certificate;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _ = Task.Run(Serve);
    }

    public string Url { get; }
    public string PreSharedKey { get; } = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48));
    public Guid AgentId { get; } = Guid.NewGuid();
    public List<string> Calls { get; } = new();

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            var context = await _listener.GetContextAsync();
            using var reader = new StreamReader(context.Request.InputStream);
            var body = await reader.ReadToEndAsync();
            Calls.Add(context.Request.Url!.AbsolutePath);
            object reply = context.Request.Url.AbsolutePath switch
            {
                "/Agent/Register" => Register(JsonSerializer.Deserialize<RegisterAgentDto>(body, Json)!),
                "/Agent/Deregister" => Deregister(JsonSerializer.Deserialize<AgentMessage>(body, Json)!),
                _ => new ServerMessage { ErrorMessage = "not found" },
            };
            var bytes = JsonSerializer.SerializeToUtf8Bytes(reply, reply.GetType(), Json);
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private RegisterAgentDto Register(RegisterAgentDto request)
    {
        using var serverKey = _certificate.GetRSAPrivateKey()!;
        if (request.Step == RegistrationStep.Initial)
        {
            using var decrypted = EncryptionHelper.Decrypt(request.PayloadBytes, PreSharedKey, null);
            var initial = JsonSerializer.Deserialize<EncryptedRegisterAgentDto>(decrypted, Json)!;
            var accepted = JsonSerializer.Serialize(new EncryptedRegisterAgentDto
            {
                Step = RegistrationStep.Confirmed,
                AgentType = initial.AgentType,
                Certificate = _certificate.Export(X509ContentType.Cert),
            }, Json);
            return new RegisterAgentDto
            {
                Step = RegistrationStep.Confirmed,
                PayloadBytes = EncryptionHelper.Encrypt(accepted, PreSharedKey, initial.MachineName + initial.Domain),
            };
        }

        var agentDetails = JsonSerializer.Deserialize<EncryptedRegisterAgentDto>(EncryptionHelper.DecryptData(serverKey, request.PayloadBytes), Json)!;
        _agentCertificate = X509CertificateLoader.LoadCertificate(agentDetails.Certificate);
        using var agentKey = _agentCertificate.GetRSAPublicKey()!;
        if (request.Step != RegistrationStep.AgentConfirmed || !EncryptionHelper.VerifyAndDecryptData(agentKey, serverKey, request, out _))
        {
            return new RegisterAgentDto { Step = RegistrationStep.Fail, Message = "signature" };
        }
        var reply = new RegisterAgentDto { Step = RegistrationStep.Complete };
        EncryptionHelper.EncryptAndSignData(agentKey, serverKey, new EncryptedRegisterAgentDto
        {
            Step = RegistrationStep.Complete,
            AgentId = AgentId,
            AgentType = agentDetails.AgentType,
        }, reply);
        return reply;
    }

    private ServerMessage Deregister(AgentMessage request)
    {
        using var serverKey = _certificate.GetRSAPrivateKey()!;
        using var agentKey = _agentCertificate!.GetRSAPublicKey()!;
        if (request.Thumbprint != _certificate.Thumbprint || !EncryptionHelper.VerifyAndDecryptData(agentKey, serverKey, request, out var payload))
        {
            return new ServerMessage { ErrorMessage = "SignatureVerificationFailed" };
        }
        var deregister = JsonSerializer.Deserialize<DeregisterAgentPayload>(payload, Json)!;
        var reply = new ServerMessage();
        EncryptionHelper.EncryptAndSignData(agentKey, serverKey, new DeregisterResultPayload { AgentType = deregister.AgentType, Succeeded = true }, reply);
        return reply;
    }

    public void Dispose() => _listener.Close();
}
