// Stand-in for DPAPI (System.Security.Cryptography.ProtectedData) off Windows: the same names and
// members the agents call. Data is sealed with AES-GCM under a random key per scope, kept in a key
// file (CurrentUser.key, LocalMachine.key) in the folder named by the environment variable
// WINDOWSHOST_DPAPI_DIR, by default WindowsHost/DataProtection under the user's local application
// data. The optional entropy is bound as associated data, so it must match on Unprotect.
// Sealed form: 12-byte nonce, 16-byte tag, cipher text.
namespace System.Security.Cryptography;

public enum DataProtectionScope
{
    CurrentUser = 0,
    LocalMachine = 1,
}

public static class ProtectedData
{
    public const string FolderVariable = "WINDOWSHOST_DPAPI_DIR";

    private const int NonceSize = 12;
    private const int TagSize = 16;
    private static readonly object Gate = new();

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(userData);
        var sealedData = new byte[NonceSize + TagSize + userData.Length];
        var nonce = sealedData.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(GetKey(scope), TagSize);
        aes.Encrypt(nonce, userData, sealedData.AsSpan(NonceSize + TagSize), sealedData.AsSpan(NonceSize, TagSize), optionalEntropy);
        return sealedData;
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        ArgumentNullException.ThrowIfNull(encryptedData);
        if (encryptedData.Length < NonceSize + TagSize)
        {
            throw new CryptographicException("The data is invalid.");
        }

        var plain = new byte[encryptedData.Length - NonceSize - TagSize];
        using var aes = new AesGcm(GetKey(scope), TagSize);
        aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize), encryptedData.AsSpan(NonceSize, TagSize), plain, optionalEntropy);
        return plain;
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
            var key = RandomNumberGenerator.GetBytes(32);
            try
            {
                // CreateNew: a key another process wrote first is the one kept.
                using var stream = OperatingSystem.IsWindows()
                    ? new FileStream(file, FileMode.CreateNew)
                    : new FileStream(file, new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write, UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite });
                stream.Write(key);
                return key;
            }
            catch (IOException) when (File.Exists(file))
            {
                return File.ReadAllBytes(file);
            }
        }
    }
}
