/*
 * Contract for encrypting, decrypting, signing and verifying byte data, including Protobuf
 * ByteString forms. The certificates and key it works with can be added, removed, set or reset.
 */
namespace ServiceDiscovery
{
    using Google.Protobuf;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    public interface ICryptoProvider
    {
        string KeyId { get; }
        byte[] Encrypt(byte[] data);
        /// <summary>
        /// Returns the encrypted bytes and hands back a signature through the out parameter.
        /// </summary>
        byte[] TryEncrypt(byte[] data, out byte[] signature);
        void Persist<TState, TMessage>(TState state, TMessage message) where TMessage : IPayload;
        /// <summary>
        /// Same pairing as TryEncrypt, but both results are Protobuf ByteStrings.
        /// </summary>
        ByteString EncryptToByteString(byte[] data, out ByteString signature);
        byte[] Decrypt(byte[] data);
        bool IsReady();
        void Reset();
        void AddCertificate(X509Certificate2 certificate);
        void RemoveCertificate(X509Certificate2 certificate);
        void SetKey(byte[] key);
        /// <summary>
        /// Each Verify overload returns a bool and yields the recovered payload through an out
        /// parameter; one overload takes the certificate explicitly.
        /// </summary>
        bool Verify(byte[] data, byte[] signature, out byte[] payload);
        bool Verify(ByteString data, ByteString signature, out byte[] payload);
        bool Verify(byte[] data, byte[] signature, X509Certificate2 certificate, out byte[] payload);
        /// <summary>
        /// Generic form, restricted to messages that implement IPayload.
        /// </summary>
        bool VerifyTyped<TMessage>(TMessage message, out byte[] payload) where TMessage : IPayload;
    }
}
