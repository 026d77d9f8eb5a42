// Stand-in for DPAPI (System.Security.Cryptography.ProtectedData) in the .NET Framework tools run under
// Mono off Windows: the net48 twin of stubs/WindowsHost/ProtectedData.cs, with the same key files
// (WINDOWSHOST_DPAPI_DIR, by default WindowsHost/DataProtection under the user's local application data)
// and the same sealed form (12-byte nonce, 16-byte tag, cipher text; the entropy as associated data),
// so that data protected by one side is unprotected by the other, as 007's pipe to the Sync Agent needs.
// .NET Framework has no AES-GCM, so BouncyCastle does it. A key file made here keeps the default file mode.
// Compiled as source, so it wins over the framework's class (warning CS0436); the scope enum stays the framework's.
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace System.Security.Cryptography;

public static class ProtectedData
{
    public const string FolderVariable = "WINDOWSHOST_DPAPI_DIR";

    private const int NonceSize = 12;
    private const int TagSize = 16;
    private static readonly object Gate = new();

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        if (userData == null) throw new ArgumentNullException(nameof(userData));
        var nonce = new byte[NonceSize];
        using (var random = RandomNumberGenerator.Create())
        {
            random.GetBytes(nonce);
        }

        // GCM gives cipher text then tag; the sealed form puts the tag first.
        var output = Run(true, scope, nonce, optionalEntropy, userData);
        var sealedData = new byte[NonceSize + TagSize + userData.Length];
        Buffer.BlockCopy(nonce, 0, sealedData, 0, NonceSize);
        Buffer.BlockCopy(output, userData.Length, sealedData, NonceSize, TagSize);
        Buffer.BlockCopy(output, 0, sealedData, NonceSize + TagSize, userData.Length);
        return sealedData;
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        if (encryptedData == null) throw new ArgumentNullException(nameof(encryptedData));
        if (encryptedData.Length < NonceSize + TagSize)
        {
            throw new CryptographicException("The data is invalid.");
        }

        var nonce = new byte[NonceSize];
        Buffer.BlockCopy(encryptedData, 0, nonce, 0, NonceSize);
        var cipherLength = encryptedData.Length - NonceSize - TagSize;
        var input = new byte[cipherLength + TagSize];
        Buffer.BlockCopy(encryptedData, NonceSize + TagSize, input, 0, cipherLength);
        Buffer.BlockCopy(encryptedData, NonceSize, input, cipherLength, TagSize);
        try
        {
            return Run(false, scope, nonce, optionalEntropy, input);
        }
        catch (InvalidCipherTextException e)
        {
            throw new CryptographicException(e.Message, e);
        }
    }

    private static byte[] Run(bool encrypt, DataProtectionScope scope, byte[] nonce, byte[]? entropy, byte[] input)
    {
        var gcm = new GcmBlockCipher(new AesEngine());
        gcm.Init(encrypt, new AeadParameters(new KeyParameter(GetKey(scope)), TagSize * 8, nonce, entropy));
        var output = new byte[gcm.GetOutputSize(input.Length)];
        var length = gcm.ProcessBytes(input, 0, input.Length, output, 0);
        gcm.DoFinal(output, length);
        return output;
    }

    private static string Folder =>
        Environment.GetEnvironmentVariable(FolderVariable) is { Length: > 0 } folder
            ? folder
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WindowsHost", "DataProtection");

    private static byte[] GetKey(DataProtectionScope scope)
    {
        lock (Gate)
        {
            var file = Path.Combine(Folder, scope + ".key");
            if (File.Exists(file))
            {
                return File.ReadAllBytes(file);
            }

            Directory.CreateDirectory(Folder);
            var key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }
            try
            {
                // CreateNew: a key another process wrote first is the one kept.
                using var stream = new FileStream(file, FileMode.CreateNew);
                stream.Write(key, 0, key.Length);
                return key;
            }
            catch (IOException) when (File.Exists(file))
            {
                return File.ReadAllBytes(file);
            }
        }
    }
}
