/*
 * Returns the SHA-256 digest of a byte array, or null when the input is null.
 */
using System.Security.Cryptography;

namespace DirectorySync
{
    public static class Sha256Hasher
    {
        public static byte[] ComputeSha256(byte[] data)
        {
            if ((data == null))
            {
                return null;
            }

            return SHA256.HashData(data);
        }
    }
}
