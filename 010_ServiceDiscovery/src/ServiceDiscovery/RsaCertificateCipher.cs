/*
 * Wraps a server certificate, installed from raw bytes by SetKey, and a client certificate,
 * supplied by AddCertificate, and passes their RSA keys to RsaOperations for encryption,
 * decryption and verification. Each operation pulls fresh key objects from the stored certificates
 * and disposes them when it returns. Both certificate fields start null and are dereferenced with
 * null-forgiving operators, so the matching setter must run before any operation that reads them.
 * Reset removes whichever certificates are set from the certificate store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace ServiceDiscovery
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using WelbeRia.PowerSyncPro;
    using Google.Protobuf;
    using Microsoft.Extensions.Logging;
    public class RsaCertificateCipher : ICryptoProvider
    {
        private readonly IAgentIdentity agentIdentity;
        private readonly ICertStoreProvider certStoreProvider;

        /// <summary>
        /// Null until SetKey or RemoveCertificate assigns it; KeyId and every operation except the
        /// certificate-taking Verify overload throw NullReferenceException before then.
        /// </summary>
        private X509Certificate2? serverCertificate;
        /// <summary>
        /// Assigned only by AddCertificate; every operation except KeyId and Decrypt reads its
        /// private key.
        /// </summary>
        private X509Certificate2? clientCertificate;

        public RsaCertificateCipher(IAgentIdentity agentIdentity, ICertStoreProvider certStoreProvider)
        {
            this.agentIdentity = agentIdentity;
            this.certStoreProvider = certStoreProvider;
        }

        public string KeyId
        {
            get
            {
                // Thumbprint is the certificate's hex-encoded SHA-1 hash.
                return this.serverCertificate!.Thumbprint;
            }
        }

        public void Persist<TTarget, TMessage>(TTarget target, TMessage message)
            where TMessage : IProtoMessage
        {
            // GetRSAPrivateKey returns null when the certificate has no private key; the
            // null-forgiving operator only silences the warning, so a null key is still passed on.
            using var privateKey = this.clientCertificate!.GetRSAPrivateKey();
            using var publicKey = this.serverCertificate!.GetRSAPublicKey();
            RsaOperations.TryEncrypt<TTarget, TMessage>(publicKey!, privateKey!, target, message);
        }

        public byte[] TryEncrypt(byte[] data, out byte[] signature)
        {
            using var privateKey = this.clientCertificate!.GetRSAPrivateKey();
            using var publicKey = this.serverCertificate!.GetRSAPublicKey();
            return RsaOperations.TryEncrypt(publicKey!, privateKey!, data, out signature);
        }

        public ByteString EncryptToByteString(byte[] data, out ByteString signature)
        {
            // The signature and ciphertext are each copied into new ByteString instances.
            var encrypted = this.TryEncrypt(data, out var signatureBytes);
            signature = ByteString.CopyFrom(signatureBytes);
            return ByteString.CopyFrom(encrypted);
        }

        public byte[] Decrypt(byte[] data)
        {
            using var publicKey = this.serverCertificate!.GetRSAPublicKey();
            return RsaOperations.Decrypt(publicKey!, data);
        }

        public byte[] Encrypt(byte[] data)
        {
            using var privateKey = this.clientCertificate!.GetRSAPrivateKey();
            return RsaOperations.Encrypt(privateKey!, data);
        }

        public bool VerifyTyped<TMessage>(TMessage message, out byte[] result)
            where TMessage : IProtoMessage
        {
            using var privateKey = this.clientCertificate!.GetRSAPrivateKey();
            using var publicKey = this.serverCertificate!.GetRSAPublicKey();
            return RsaOperations.Verify<TMessage>(publicKey!, privateKey!, message, out result);
        }

        public bool Verify(byte[] payload, byte[] signature, out byte[] result)
        {
            using var privateKey = this.clientCertificate!.GetRSAPrivateKey();
            using var publicKey = this.serverCertificate!.GetRSAPublicKey();
            return RsaOperations.Verify(publicKey!, privateKey!, payload, signature, out result);
        }

        /// <summary>
        /// Checks against the caller's certificate instead of the stored server certificate, but
        /// still needs the client certificate to be set.
        /// </summary>
        public bool Verify(byte[] payload, byte[] signature, X509Certificate2 certificate, out byte[] result)
        {
            using var privateKey = this.clientCertificate!.GetRSAPrivateKey();
            using var publicKey = certificate.GetRSAPublicKey();
            return RsaOperations.Verify(publicKey!, privateKey!, payload, signature, out result);
        }

        public bool Verify(ByteString payload, ByteString signature, out byte[] result)
        {
            using var privateKey = this.clientCertificate!.GetRSAPrivateKey();
            using var publicKey = this.serverCertificate!.GetRSAPublicKey();
            return RsaOperations.Verify(publicKey!, privateKey!, payload.ToByteArray(), signature.ToByteArray(), out result);
        }

        public void SetKey(byte[] certificateData)
        {
            using X509Store store = this.certStoreProvider.OpenStore();
            // Throws CryptographicException if the bytes are not a valid certificate, before the
            // store, registry or field are touched.
            X509Certificate2 certificate = new(certificateData);
            // Skips the add when an equal certificate is already in the store, so repeated calls
            // do not create duplicates.
            if (!store.Certificates.Contains(certificate))
            {
                store.Add(certificate);
            }
            // Written only after the store step succeeds, so a failed add leaves the registry
            // value and field unchanged.
            this.agentIdentity.Registry.SetValue("ServerCertificate", certificate.Thumbprint);
            this.serverCertificate = certificate;
        }

        public void AddCertificate(X509Certificate2 certificate)
        {
            // Only replaces the field; the certificate is not added to the store.
            this.clientCertificate = certificate;
        }

        public void RemoveCertificate(X509Certificate2 certificate)
        {
            this.serverCertificate = certificate;
        }

        public void Reset()
        {
            try
            {
                using X509Store store = this.certStoreProvider.OpenStore();
                // Removal needs the store opened for writing.
                store.Open(OpenFlags.ReadWrite);
                // Each null check lets Reset run before setup; the fields keep their certificates
                // afterwards, and any exception is discarded without reaching the caller.
                if (this.clientCertificate != null)
                {
                    store.Remove(this.clientCertificate);
                }
                if (this.serverCertificate != null)
                {
                    store.Remove(this.serverCertificate);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
