/*
 * A static byte array shared across the assembly, null until assigned.
 */
namespace ServiceDiscovery
{
    internal sealed class SaltBytes
    {
        internal static byte[] Bytes;
    }
}
