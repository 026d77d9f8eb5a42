/*
 * Wraps native handles in SafeHandle subclasses so the runtime releases each one once. One kind is
 * freed with NativeCrypto.LocalFree; the other is a protection descriptor that Open creates from a
 * string and that release closes.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace DirectorySync
{
    internal sealed class SafeNativeHandle : SafeHandle
    {
        /// <summary>
        /// Private because instances come from the interop marshaller filling an out parameter;
        /// passing true makes the handle owned, so ReleaseHandle runs.
        /// </summary>
        private SafeNativeHandle() : base(IntPtr.Zero, true)
        {
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle() =>
            NativeCrypto.LocalFree(handle) == IntPtr.Zero;
    }

    internal sealed class SafeCryptoHandle : SafeHandle
    {
        private SafeCryptoHandle() : base(IntPtr.Zero, true)
        {
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        public static SafeCryptoHandle Open(string input)
        {
            SafeCryptoHandle output;
            int result = NativeCrypto.NCryptCreateProtectionDescriptor(input, 0u, out output);
            // Any nonzero status becomes a CryptographicException carrying that code, so Open
            // returns only handles that came with a zero status.
            if (result != 0)
            {
                throw new CryptographicException(result);
            }
            return output;
        }

        protected override bool ReleaseHandle() =>
            NativeCrypto.NCryptCloseProtectionDescriptor(handle) == 0;
    }
}
