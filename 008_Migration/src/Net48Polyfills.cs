// The .NET Core members the linked 004 files use that .NET Framework 4.8 lacks (user-session side only).
namespace System.Collections.Generic
{
    internal static class KeyValuePairDeconstruction
    {
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }
    }
}

namespace System.Security.Cryptography
{
    internal static class Sha256HashData
    {
        extension(SHA256)
        {
            public static byte[] HashData(byte[] data)
            {
                using var sha = SHA256.Create();
                return sha.ComputeHash(data);
            }
        }
    }
}
