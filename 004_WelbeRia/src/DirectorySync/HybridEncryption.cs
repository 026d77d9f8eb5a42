/*
 * Packs bytes into a blob made of a 2-byte length, an RSA-encrypted AES-256 session key and the
 * AES ciphertext, and unpacks that blob again. Each encrypt call generates a fresh session key.
 * Signatures are RSA-SHA256 with PSS padding, made over either the plain bytes or the JSON of a
 * token whose PasswordHash holds the blob. A second pair of methods takes the AES key and IV from
 * a Base64 string, optionally XORed with text, to encrypt a string or open a decrypting stream.
 */
using System.Security.Cryptography;
using System.Text.Json;
namespace DirectorySync;

public static class HybridEncryption
{
    /// <summary>
    /// Serializes the data, stores its blob in PasswordHash, then serializes the token with that
    /// hash set and signs those JSON bytes into PasswordSalt. The token is serialized before
    /// PasswordSalt is assigned, and the generic DecryptAndVerify reproduces this by clearing
    /// PasswordSalt.
    /// </summary>
    public static void EncryptWithSignature<TSigned, T>(RSA senderPrivateKey, RSA recipientPublicKey, TSigned data, T transitToken) 
        where T : ICredentialHash {
        
        var pureObject = JsonSerializer.SerializeToUtf8Bytes(data, InstanceHolder102.GetInstance());
        using var aes = Aes.Create();
        aes.KeySize = 256;
        aes.GenerateKey();
        // The IV is 16 zero bytes, and every decrypt method here sets the same IV, so the blob
        // carries no IV.
        aes.IV = new byte[16]; 
         
        
        byte[] encryptedKey = senderPrivateKey.Encrypt(
            aes.Key,
            RSAEncryptionPadding.Pkcs1);

        using var aesEncryptor = aes.CreateEncryptor();
        using var stream = new MemoryStream();
        // The key length is written as a short in machine byte order, which the decrypt methods
        // read back with BitConverter.ToInt16. A 2048-bit RSA key gives 256 here.
        stream.Write(BitConverter.GetBytes((short) encryptedKey.Length));
        stream.Write(encryptedKey);
        // The blob is read only after this block ends, because disposing the CryptoStream writes
        // the final padded block; MemoryStream.ToArray still works after it is disposed.
        using (var cryptoStream = new CryptoStream(stream, aesEncryptor, CryptoStreamMode.Write))
            cryptoStream.Write(pureObject);
        
        transitToken.PasswordHash = stream.ToArray();
        var payload = JsonSerializer.SerializeToUtf8Bytes(transitToken, InstanceHolder29.GetInstance());
        transitToken.PasswordSalt = recipientPublicKey.SignData(payload,
            HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
    }
    
    /// <summary>
    /// Builds the same blob layout, but returns it and signs the plain input bytes rather than a
    /// serialized token.
    /// </summary>
    public static byte[] EncryptWithSignature(RSA senderPrivateKey, RSA recipientPublicKey, byte[] pureObject, out byte[] signature)
    {
        using var aes = Aes.Create();
        aes.KeySize = 256;
        aes.GenerateKey();
        aes.IV = new byte[16]; 
         
        
        byte[] encryptedKey = senderPrivateKey.Encrypt(
            aes.Key,
            RSAEncryptionPadding.Pkcs1);

        using var aesEncryptor = aes.CreateEncryptor();
        using var stream = new MemoryStream();
        stream.Write(BitConverter.GetBytes((short) encryptedKey.Length));
        stream.Write(encryptedKey);
        using (var cryptoStream = new CryptoStream(stream, aesEncryptor, CryptoStreamMode.Write))
            cryptoStream.Write(pureObject);

        signature = recipientPublicKey.SignData(pureObject,
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
        
        return stream.ToArray();
    }
    
    public static byte[] EncryptPayload(RSA senderPrivateKey, byte[] pureObject)
    {
        using var aes = Aes.Create();
        aes.KeySize = 256;
        aes.GenerateKey();
        aes.IV = new byte[16]; 
        
        
        byte[] encryptedKey = senderPrivateKey.Encrypt(
            aes.Key,
            RSAEncryptionPadding.Pkcs1);

        using var aesEncryptor = aes.CreateEncryptor();
        using var stream = new MemoryStream();
        stream.Write(BitConverter.GetBytes((short) encryptedKey.Length));
        stream.Write(encryptedKey);
        using (var cryptoStream = new CryptoStream(stream, aesEncryptor, CryptoStreamMode.Write))
            cryptoStream.Write(pureObject);
        
        return stream.ToArray();
    }
    
    /// <summary>
    /// Reads the length prefix, RSA-decrypts the session key, AES-decrypts the rest and checks the
    /// signature over the decrypted bytes. Any exception, such as a short blob or a wrong key,
    /// gives false with decryptedToken null.
    /// </summary>
    public static bool DecryptAndVerify(RSA senderPublicKey, RSA receiverPrivateKey, byte[] protectedData, byte[] signature, out byte[] decryptedToken)
    {

        try {
            using var aes = Aes.Create();
            aes.KeySize = 256;
            aes.IV = new byte[16];

            short len = BitConverter.ToInt16(protectedData);
            var key = new byte[len];
            using var ms = new MemoryStream(protectedData);
            // Skipping the prefix places the stream on the encrypted key. After the Read it sits
            // on the ciphertext, which the CryptoStream reads to the end.
            ms.Position += sizeof(short);
            var unused = ms.Read(key, 0, len);
            aes.Key = receiverPrivateKey.Decrypt(key,RSAEncryptionPadding.Pkcs1);
            
            var unencryptor = aes.CreateDecryptor();
            using var cryptoStream = new CryptoStream(ms, unencryptor, CryptoStreamMode.Read);
            using var result = new MemoryStream();
            cryptoStream.CopyTo(result);
            decryptedToken = result.ToArray();
            
            //Validate the decrypted data with signature
            return senderPublicKey.VerifyData(decryptedToken, signature, HashAlgorithmName.SHA256,
                RSASignaturePadding.Pss);
        }
        catch (Exception e) {

            decryptedToken = null;
            return false;
        }
    }
    
    /// <summary>
    /// Decrypts the blob in PasswordHash the same way. It accepts the token if PasswordSalt
    /// verifies against either the token's JSON or the decrypted bytes, which matches either
    /// signing method above.
    /// </summary>
    public static bool DecryptAndVerify<T>(RSA senderPublicKey, RSA receiverPrivateKey, T protectedObject, out byte[] decryptedToken)
        where T : ICredentialHash {

        try {
            using var aes = Aes.Create();
            aes.KeySize = 256;
            aes.IV = new byte[16];

            short len = BitConverter.ToInt16(protectedObject.PasswordHash);
            var key = new byte[len];
            using var ms = new MemoryStream(protectedObject.PasswordHash);
            ms.Position += sizeof(short);
            var unused = ms.Read(key, 0, len);
            aes.Key = receiverPrivateKey.Decrypt(key,RSAEncryptionPadding.Pkcs1);
            
            var unencryptor = aes.CreateDecryptor();
            using var cryptoStream = new CryptoStream(ms, unencryptor, CryptoStreamMode.Read);
            using var result = new MemoryStream();
            cryptoStream.CopyTo(result);
            decryptedToken = result.ToArray();
            
            //Get the original signature from the original token - ensure a null afterwards
            var signature = protectedObject.PasswordSalt;
            // With PasswordSalt cleared, the JSON matches the token as it was signed. The caller's
            // object keeps PasswordSalt null afterwards.
            protectedObject.PasswordSalt = null;
            
            //Serialize the rest of the token fields to verify the signature matches
            var payload = JsonSerializer.SerializeToUtf8Bytes(protectedObject, InstanceHolder29.GetInstance());
            
            //Validate the returned transit token with signature
            return senderPublicKey.VerifyData(payload, signature, HashAlgorithmName.SHA256,
                       RSASignaturePadding.Pss)
                   || senderPublicKey.VerifyData(decryptedToken, signature, HashAlgorithmName.SHA256,
                       RSASignaturePadding.Pss);
        }
        catch (Exception e) {

            decryptedToken = null;
            return false;
        }
    }

    /// <summary>
    /// Decrypts any blob produced above without checking a signature. Unlike DecryptAndVerify,
    /// failures throw to the caller.
    /// </summary>
    public static byte[] DecryptPayload(RSA receiverPrivateKey, byte[] protectedData)
    {
        using var aes = Aes.Create();
         aes.KeySize = 256;
        aes.IV = new byte[16];

        short len = BitConverter.ToInt16(protectedData);
        var key = new byte[len];
        using var ms = new MemoryStream(protectedData);
        ms.Position += sizeof(short);
        var unused = ms.Read(key, 0, len);
        aes.Key = receiverPrivateKey.Decrypt(key,RSAEncryptionPadding.Pkcs1);
            
        var unencryptor = aes.CreateDecryptor();
        using var cryptoStream = new CryptoStream(ms, unencryptor, CryptoStreamMode.Read);
        using var result = new MemoryStream();
        cryptoStream.CopyTo(result);
        return result.ToArray();
    }
    
    public static byte[] EncryptString(string secretKey, string iv, string text) {

#pragma warning disable CA1416
        using var aes = Aes.Create();
        
        var fullCipher = Convert.FromBase64String(iv);
        // The first 16 decoded bytes are the IV and the rest are the key. 48 decoded bytes give a
        // 32-byte AES-256 key, and fewer than 16 give a negative size and throw.
        var key = new byte[fullCipher.Length - 16];
        var actualIv = new byte[16];
        Array.Copy(fullCipher, 16, key, 0, key.Length);
        Array.Copy(fullCipher, 0, actualIv, 0, actualIv.Length);

        //XOR with passed key
        if (text is not null) {
            var bytePassword = System.Text.Encoding.UTF8.GetBytes(text);
            // Only the first min(key, text) bytes change. With a 32-byte key and text "ab", key
            // bytes 0 and 1 are XORed with 0x61 and 0x62.
            for (var i=0; i < Math.Min(key.Length, bytePassword.Length); i++) {
                key[i] ^= bytePassword[i];
            }
        }
        
        byte[] encrypted;
        using var encryptor = aes.CreateEncryptor(key, actualIv);
        using var memstream = new MemoryStream();
        using (var cryptoStream = new CryptoStream(memstream, encryptor, CryptoStreamMode.Write))
        using (var sw = new StreamWriter(cryptoStream)) {
            sw.Write(secretKey);
        }
        // Closing the StreamWriter flushes the UTF-8 text and the final padded block through the
        // CryptoStream, so the array is taken only after both using blocks close.
        encrypted = memstream.ToArray();
        return encrypted;
#pragma warning restore CA1416
    }

    /// <summary>
    /// Derives the key and IV exactly as EncryptString does, so the same iv and text decrypt its
    /// output. The caller reads plaintext from the returned stream and must dispose it.
    /// </summary>
    public static CryptoStream OpenDecryptStream(byte[] data, string iv, string text) {

#pragma warning disable CA1416
        using var aes = Aes.Create();

        var fullCipher = Convert.FromBase64String(iv);
        var key = new byte[fullCipher.Length - 16];
        var actualIv = new byte[16];
        Array.Copy(fullCipher, 16, key, 0, key.Length);
        Array.Copy(fullCipher, 0, actualIv, 0, actualIv.Length);

        //XOR with passed key
        if (text is not null) {
            var bytePassword = System.Text.Encoding.UTF8.GetBytes(text);
            for (var i=0; i < Math.Min(key.Length, bytePassword.Length); i++) {
                key[i] ^= bytePassword[i];
            }
        }

        var unencryptor = aes.CreateDecryptor(key, actualIv);
        return new CryptoStream(new MemoryStream(data), unencryptor, CryptoStreamMode.Read);
#pragma warning restore CA1416
    }
}
