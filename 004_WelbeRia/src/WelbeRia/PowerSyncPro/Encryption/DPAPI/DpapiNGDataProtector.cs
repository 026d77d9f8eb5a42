/*
 * Encrypts and decrypts byte arrays with Windows DPAPI-NG through NCrypt calls, tying protection
 * to the current Windows user's SID. ProtectSecret builds the protection descriptor on its first
 * call and keeps it in a field for later calls. UnprotectSecret needs no descriptor of its own.
 * Both methods throw CryptographicException on a nonzero status, copy the native output into a
 * managed array, and free the native buffer through LocalAllocHandle.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Principal;

namespace WelbeRia.PowerSyncPro.Encryption.DPAPI;

public class DpapiNGDataProtector
{
    /// <summary>
    /// Asks NCrypt not to show any user interface.
    /// </summary>
    const uint NCRYPT_SILENT_FLAG = 0x00000040;

    NCryptProtectionDescriptorHandle descriptorHandle;

    [SupportedOSPlatform("windows")]
    public byte[] ProtectSecret( byte[] userData )
    {
        // Built once for each instance from the identity that makes the first call, and reused
        // after that even if later calls run under another user.
        if( descriptorHandle is null )
            descriptorHandle = NCryptProtectionDescriptorHandle.Create( $"SID={WindowsIdentity.GetCurrent().User}" );

        LocalAllocHandle cipher;
        uint cipherSize;
        int retVal = NativeMethods.NCryptProtectSecret( descriptorHandle, NCRYPT_SILENT_FLAG, userData, (uint)userData.Length, IntPtr.Zero, IntPtr.Zero, out cipher, out cipherSize );
        if( retVal != 0 )
            throw new CryptographicException( retVal );

        using( cipher )
        {
            byte[] encryptedData = new byte[cipherSize];
            Marshal.Copy( cipher.DangerousGetHandle(), encryptedData, 0, encryptedData.Length );

            return encryptedData;
        }
    }

    [SupportedOSPlatform("windows")]
    public byte[] UnprotectSecret( byte[] encryptedData )
    {
        LocalAllocHandle clear;
        uint clearSize;
        int retVal = NativeMethods.NCryptUnprotectSecret( IntPtr.Zero, NCRYPT_SILENT_FLAG, encryptedData, (uint)encryptedData.Length, IntPtr.Zero, IntPtr.Zero, out clear, out clearSize );
        if( retVal != 0 )
            throw new CryptographicException( retVal );

        using( clear )
        {
            byte[] userData = new byte[clearSize];
            Marshal.Copy( clear.DangerousGetHandle(), userData, 0, userData.Length );

            return userData;
        }
    }
}
