/*
 * Protects and unprotects byte arrays with the Windows CNG calls NCryptProtectSecret and
 * NCryptUnprotectSecret. Protection uses a descriptor tied to the current user's SID. Unprotection
 * passes no descriptor handle, so the protected blob itself must identify it. A nonzero status
 * from either call becomes a CryptographicException.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Principal;

namespace DirectorySync;

public class WindowsSidProvider
{
    private static uint s_entropySize;
    private SafeCryptoHandle s_Entropy;

    [SupportedOSPlatform("windows")]
    public byte[] LookupSidBytes(byte[] data)
    {
        // The descriptor is opened once per instance on first use and reused afterwards, so a
        // later change of the calling identity does not change it.
        s_Entropy ??= SafeCryptoHandle.Open($"SID={WindowsIdentity.GetCurrent().User.Value}");

        var result = NativeCrypto.NCryptProtectSecret(s_Entropy, 64, data, (uint) data.Length, IntPtr.Zero, IntPtr.Zero, out var resultHandle,
            out var resultize);
        if (result != 0) {
            throw new CryptographicException(result);
        }

        // The native output buffer belongs to resultHandle, so its bytes are copied into a managed
        // array before the using block releases the handle.
        using (resultHandle) {
            var encrypted = new byte[resultize];
            Marshal.Copy(resultHandle.DangerousGetHandle(), encrypted, 0, encrypted.Length);
            return encrypted;
        }
    }

    [SupportedOSPlatform("windows")]
    public byte[] ConvertSidBytes(byte[] data)
    {
        var result = NativeCrypto.NCryptUnprotectSecret(IntPtr.Zero, 64, data, (uint) data.Length, IntPtr.Zero, IntPtr.Zero, out var resultHandle,
            out var resultLen);
        if (result != 0) {
            throw new CryptographicException(result);
        }

        using (resultHandle) {
            var decrypted = new byte[resultLen];
            Marshal.Copy(resultHandle.DangerousGetHandle(), decrypted, 0, decrypted.Length);
            return decrypted;
        }
    }
}
