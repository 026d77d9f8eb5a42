/*
 * Declares encryption, signing, verification and decryption of agent data using agent and server
 * certificates, with byte array and Protobuf ByteString forms of the same operations.
 */
using WelbeRia.PowerSyncPro.Encryption;
using Google.Protobuf;
using System.Security.Cryptography.X509Certificates;

namespace WelbeRia.PowerSyncPro.Agents;

public interface IAgentDataEncryptor
{
    string ServerThumbprint { get; }
    byte[] DecryptData(byte[] data);
    byte[] EncryptAndSignData(byte[] data, out byte[] signature);

    /// <summary>
    /// The container must carry a payload with a signature, the same constraint the container-based
    /// verify overload uses.
    /// </summary>
    void AttachPayload<TPayload, TMessageContainer>(TPayload payload, TMessageContainer agentMessage)
        where TMessageContainer : IHasPayloadWithSignature;

    ByteString EncryptAndSignDataAsByteString(byte[] data, out ByteString signature);
    byte[] EncryptData(byte[] data);
    bool IsValid();
    void RemoveCertificates();
    void SetAgentCertificate(X509Certificate2 cert);
    void SetServerCertificate(X509Certificate2 cert);
    void StoreServerCertificate(byte[] serverCertificate);
    /// <summary>
    /// Each verify overload returns success as a bool and hands the decrypted bytes back through an
    /// out parameter.
    /// </summary>
    bool VerifyAndDecryptData(byte[] encryptedData, byte[] signature, out byte[] decryptedData);
    bool VerifyAndDecryptData(ByteString encryptedData, ByteString signature, out byte[] decryptedData);
    bool VerifyAndDecryptData(byte[] encryptedData, byte[] signature, X509Certificate2 publicKeyCert, out byte[] decryptedData);
    bool VerifyAndDecryptData<TEncrypedContainer>(TEncrypedContainer encrypedContainer, out byte[] decryptedData)
                where TEncrypedContainer : IHasPayloadWithSignature;
}
