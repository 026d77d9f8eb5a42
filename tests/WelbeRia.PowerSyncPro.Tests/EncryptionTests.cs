using System.Security.Cryptography;
using System.Text.Json;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Encryption;
using WelbeRia.PowerSyncPro.Serialization;

namespace WelbeRia.PowerSyncPro.Tests;

public class EncryptionTests
{
    [Fact]
    public void AgentMessage_SignedAndEncrypted_IsReadByServer_AndAChangedSignatureIsRefused()
    {
        using var server = RSA.Create(2048);
        using var agent = RSA.Create(2048);
        var payload = new UpdateRegisteredDomainPayload { ComputerName = "PC1", AgentType = AgentType.SyncAgent, NewDomain = "new.example" };
        var message = new AgentMessage { ComputerName = "PC1", Thumbprint = "AB" };

        // Agent side: server's public key encrypts, agent's private key signs.
        EncryptionHelper.EncryptAndSignData(server, agent, payload, message);
        var sent = JsonSerializer.Serialize(message, DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions);

        // Server side: agent's public key verifies, server's private key decrypts.
        var received = JsonSerializer.Deserialize<AgentMessage>(sent, DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions);
        Assert.True(EncryptionHelper.VerifyAndDecryptData(agent, server, received, out var data));
        var read = JsonSerializer.Deserialize<UpdateRegisteredDomainPayload>(data, DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions);
        Assert.Equal("new.example", read.NewDomain);
        Assert.Equal(AgentType.SyncAgent, read.AgentType);

        var tampered = JsonSerializer.Deserialize<AgentMessage>(sent, DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions);
        var signature = tampered.SignatureBytes;
        signature[10] ^= 0xFF;
        tampered.SignatureBytes = signature;
        Assert.False(EncryptionHelper.VerifyAndDecryptData(agent, server, tampered, out _));
    }

    [Fact]
    public void PreSharedKey_RoundTrip_NeedsTheSameMachineName()
    {
        var psk = Convert.ToBase64String(Enumerable.Range(1, 48).Select(i => (byte)(i * 7)).ToArray());
        const string json = "{\"ComputerName\":\"PC1\"}";

        var encrypted = EncryptionHelper.Encrypt(json, psk, "PC1corp.example");
        using (var reader = new StreamReader(EncryptionHelper.Decrypt(encrypted, psk, "PC1corp.example")))
            Assert.Equal(json, reader.ReadToEnd());

        // The agent's first call encrypts with the key alone.
        using (var reader = new StreamReader(EncryptionHelper.Decrypt(EncryptionHelper.Encrypt(json, psk), psk, null)))
            Assert.Equal(json, reader.ReadToEnd());

        Assert.ThrowsAny<CryptographicException>(() => new StreamReader(EncryptionHelper.Decrypt(encrypted, psk, "PC2corp.example")).ReadToEnd());
    }
}
