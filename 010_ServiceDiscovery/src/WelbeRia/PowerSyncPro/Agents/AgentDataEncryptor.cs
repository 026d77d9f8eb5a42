/*
 * Holds the agent's own certificate and the server's certificate, and uses RSA keys taken from
 * them to encrypt, sign, decrypt and verify data through EncryptionHelper. Both certificates start
 * unset and are supplied through SetAgentCertificate, SetServerCertificate or
 * StoreServerCertificate. IsValid reports whether both are present, and the crypto methods read
 * them directly. Each call extracts fresh RSA key objects and disposes them when it returns.
 * StoreServerCertificate and RemoveCertificates also change the certificate store returned by the
 * provider.
 */
using System;
using WelbeRia.PowerSyncPro.Encryption;
using Google.Protobuf;
using System.Security.Cryptography.X509Certificates;

namespace WelbeRia.PowerSyncPro.Agents;


public class AgentDataEncryptor : IAgentDataEncryptor
{
    private readonly IAgent m_agent;
    private readonly ICertificateStoreProvider _certificateStoreProvider;
    /// <summary>
    /// Null until one of the server-certificate setters runs; supplies the public key used with
    /// outgoing data and for checking incoming signatures.
    /// </summary>
    private X509Certificate2 m_serverCertificate;
    /// <summary>
    /// Null until SetAgentCertificate runs; supplies the private key in every method except
    /// EncryptData.
    /// </summary>
    private X509Certificate2 m_agentCertificate;
    
    public AgentDataEncryptor(IAgent agent, ICertificateStoreProvider certificateStoreProvider)
    {
        m_agent = agent;
        _certificateStoreProvider = certificateStoreProvider;
    }

    public string ServerThumbprint => m_serverCertificate.Thumbprint;

    /// <summary>
    /// True only when both certificates have been set, which every method pairing the two keys
    /// relies on.
    /// </summary>
    public bool IsValid()
    {
        return m_serverCertificate != null && m_agentCertificate != null;
    }

    public void AttachPayload<TPayload, TMessageContainer>(TPayload payload, TMessageContainer agentMessage)
        where TMessageContainer : IHasPayloadWithSignature
    {
        // The agent private key and server public key are created per call, and using disposes
        // them when the method returns.
        using var servercertRSA = m_agentCertificate.GetRSAPrivateKey();
        using var serverPublickCertRSA = m_serverCertificate.GetRSAPublicKey();
        EncryptionHelper.EncryptAndSignData(serverPublickCertRSA, servercertRSA, payload, agentMessage);// ie. call/message to server                
    }
    
    public byte[] EncryptAndSignData(byte[] data, out byte[] signature)
    {
        using var servercertRSA = m_agentCertificate.GetRSAPrivateKey();
        using var serverPublickCertRSA = m_serverCertificate.GetRSAPublicKey();
        return EncryptionHelper.EncryptAndSignData(serverPublickCertRSA, servercertRSA , data, out signature);  // ie. call/message to server
    }

    /// <summary>
    /// Runs the byte-array overload, then copies the ciphertext and signature into protobuf
    /// ByteStrings.
    /// </summary>
    public ByteString EncryptAndSignDataAsByteString(byte[] data, out ByteString signature)
    {
        data = EncryptAndSignData(data, out var sig);// ie. call/message to server        
        signature = ByteString.CopyFrom(sig);
        return ByteString.CopyFrom(data);
    }

    /// <summary>
    /// Encrypt the data using the server's public certificate key
    /// </summary>
    /// <param name="data"></param>
    public byte[] EncryptData(byte[] data)
    {
       // Needs only the server certificate, since no signature is produced.
       using var serverPublickCertRSA = m_serverCertificate.GetRSAPublicKey();
        return EncryptionHelper.EncryptData(serverPublickCertRSA, data);// call/message to server                        
    }

    public byte[] DecryptData(byte[] data)
    {
        // Needs only the agent certificate's private key.
        using var servercertRSA = m_agentCertificate.GetRSAPrivateKey();
        return EncryptionHelper.DecryptData(servercertRSA, data);
    }

    public bool VerifyAndDecryptData<TEncrypedContainer>(TEncrypedContainer encrypedContainer, out byte[] decryptedData)
        where TEncrypedContainer : IHasPayloadWithSignature
    {
        using var servercertRSA = m_agentCertificate.GetRSAPrivateKey();
        using var serverPublickCertRSA = m_serverCertificate.GetRSAPublicKey();
        return EncryptionHelper.VerifyAndDecryptData(serverPublickCertRSA, servercertRSA, encrypedContainer, out decryptedData);
    }

    public bool VerifyAndDecryptData(byte[] encryptedData, byte[] signature, out byte[] decryptedData)
    {
        using var servercertRSA = m_agentCertificate.GetRSAPrivateKey();
        using var serverPublickCertRSA = m_serverCertificate.GetRSAPublicKey();
        return EncryptionHelper.VerifyAndDecryptData(serverPublickCertRSA, servercertRSA, encryptedData, signature, out decryptedData);
    }

    /// <summary>
    /// Same as the overload above, except the public key comes from the caller's certificate rather
    /// than the stored server certificate.
    /// </summary>
    public bool VerifyAndDecryptData(byte[] encryptedData, byte[] signature, X509Certificate2 publicKeyCert, out byte[] decryptedData)
    {
        using var servercertRSA = m_agentCertificate.GetRSAPrivateKey();
        using var serverPublickCertRSA = publicKeyCert.GetRSAPublicKey();
        return EncryptionHelper.VerifyAndDecryptData(serverPublickCertRSA, servercertRSA, encryptedData, signature, out decryptedData);
    }

    public bool VerifyAndDecryptData(ByteString encryptedData, ByteString signature, out byte[] decryptedData)
    {
        using var servercertRSA = m_agentCertificate.GetRSAPrivateKey();
        using var serverPublickCertRSA = m_serverCertificate.GetRSAPublicKey();
        // ToByteArray copies both ByteStrings into plain arrays for the helper.
        return EncryptionHelper.VerifyAndDecryptData(serverPublickCertRSA, servercertRSA, encryptedData.ToByteArray(), signature.ToByteArray(), out decryptedData);
    }

    public void StoreServerCertificate(byte[] serverCertificate)
    {
        using var store = _certificateStoreProvider.GetStore();
        
        // Parses the raw certificate bytes; the certificate is added only if the store lacks an
        // equal one, so repeat calls add no duplicate.
        var serverCert = new X509Certificate2(serverCertificate);
        if (!store.Certificates.Contains(serverCert))
        {
            store.Add(serverCert);
        }

        // Saves the thumbprint in the agent settings before making the certificate current.
        m_agent.Settings.SetValue(AgentConstants.SERVER_THUMBPRINT_SETTING_NAME, serverCert.Thumbprint);
        m_serverCertificate = serverCert;
    }

    /// <summary>
    /// Replaces the in-memory certificate only; the store and settings are left unchanged.
    /// </summary>
    public void SetAgentCertificate(X509Certificate2 cert)
    {
        m_agentCertificate = cert;
    }

    public void SetServerCertificate(X509Certificate2 cert)
    {
        m_serverCertificate = cert;
    }

    public void RemoveCertificates()
    {
        try
        {
            // Removes whichever certificates are set from a store opened read/write; any exception
            // is caught and dropped, so this method never throws.
            using var store = _certificateStoreProvider.GetStore();
            //Open store in Read/Write mode to allow adding/removing
            store.Open(OpenFlags.ReadWrite);

            // Remove server and agent certificates
            if (m_agentCertificate != null) store.Remove(m_agentCertificate);
            if (m_serverCertificate != null) store.Remove(m_serverCertificate);
        }
        catch (Exception)
        {
        }
    }
}
