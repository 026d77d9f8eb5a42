/*
 * SafeHandle that wraps an NCrypt protection descriptor. Create builds one from a descriptor
 * string such as "SID=..." and throws CryptographicException with the native status on any nonzero
 * result. The handle closes the descriptor when it is released.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace WelbeRia.PowerSyncPro.Encryption.DPAPI;

sealed class NCryptProtectionDescriptorHandle : SafeHandle
{
    NCryptProtectionDescriptorHandle() : base( IntPtr.Zero, true ) { }

    public override bool IsInvalid => handle == IntPtr.Zero;

    public static NCryptProtectionDescriptorHandle Create( string protectionDescriptor )
    {
        NCryptProtectionDescriptorHandle descriptor;
        int retVal = NativeMethods.NCryptCreateProtectionDescriptor( protectionDescriptor, 0, out descriptor );
        if( retVal != 0 )
            throw new CryptographicException( retVal );
        return descriptor;
    }

    protected override bool ReleaseHandle()
    {
        // A zero status from the close call means success, so release reports true only then.
        return NativeMethods.NCryptCloseProtectionDescriptor( handle ) == 0;
    }
}
