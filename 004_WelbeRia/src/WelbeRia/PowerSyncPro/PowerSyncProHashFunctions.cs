using System.Security.Cryptography;
using System.Text.Json;

namespace WelbeRia.PowerSyncPro;

public static class PowerSyncProHashFunctions
{
    /// <summary>
    /// Hashes the migration agent file using SHA256 and returns the hash bytes
    /// </summary>
    public static byte[] HashMigrationAgentFile(byte[] data)
    {
        if (data is null)
        {
            return null;
        }

        return SHA256.HashData(data);
    }
}
