using System.Security.Cryptography.X509Certificates;
using Google.Protobuf;
using Microsoft.Extensions.DependencyInjection;
using WelbeRia.PowerSyncPro.Encryption;

namespace WelbeRia.PowerSyncPro.Agents.Tests;

public class AgentDataEncryptorTests : AgentTestBase
{
    [Fact]
    public void Payloads_round_trip_between_agent_and_server_and_a_changed_signature_is_refused()
    {
        using var agentCertificate = CreateCertificate("PSP SyncAgent");
        using var serverCertificate = CreateCertificate("PSP Test Server");
        using var provider = AgentServices().BuildServiceProvider();
        var encryptor = provider.GetRequiredService<IAgentDataEncryptor>();
        encryptor.SetAgentCertificate(agentCertificate);
        encryptor.SetServerCertificate(serverCertificate);
        using var agentKey = agentCertificate.GetRSAPublicKey()!;
        using var serverKey = serverCertificate.GetRSAPrivateKey()!;
        var data = "directory objects"u8.ToArray();

        var sent = encryptor.EncryptAndSignDataAsByteString(data, out var sentSignature);
        Assert.True(EncryptionHelper.VerifyAndDecryptData(agentKey, serverKey, sent.ToByteArray(), sentSignature.ToByteArray(), out var atServer));
        Assert.Equal(data, atServer);

        var reply = EncryptionHelper.EncryptAndSignData(agentKey, serverKey, data, out var replySignature);
        Assert.True(encryptor.VerifyAndDecryptData(ByteString.CopyFrom(reply), ByteString.CopyFrom(replySignature), out var atAgent));
        Assert.Equal(data, atAgent);

        replySignature[0] ^= 1;
        Assert.False(encryptor.VerifyAndDecryptData(reply, replySignature, out _));
    }
}
