/*
 * Holds one process-wide key as a byte array in a mutable static field.
 */
using System;

namespace DirectorySync
{
    internal sealed class SharedKeyHolder
    {
        internal static Byte[] SharedKey;
    }
}
