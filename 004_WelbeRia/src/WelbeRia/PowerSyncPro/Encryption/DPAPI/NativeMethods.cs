using System.Runtime.InteropServices;

namespace WelbeRia.PowerSyncPro.Encryption.DPAPI;

/// <summary>
/// DPAPI-NG calls (Windows only). The ncrypt functions return 0 on success.
/// </summary>
static class NativeMethods
{
    [DllImport( "kernel32.dll", SetLastError = true )]
    internal static extern IntPtr LocalFree( IntPtr memory );

    [DllImport( "ncrypt.dll" )]
    internal static extern int NCryptCloseProtectionDescriptor( IntPtr descriptorHandle );

    [DllImport( "ncrypt.dll", CharSet = CharSet.Unicode )]
    internal static extern int NCryptCreateProtectionDescriptor( string descriptorString, uint flags, out NCryptProtectionDescriptorHandle descriptor );

    [DllImport( "ncrypt.dll" )]
    internal static extern int NCryptProtectSecret( NCryptProtectionDescriptorHandle descriptor, uint flags, byte[] data, uint dataLength, IntPtr memoryParameters, IntPtr window, out LocalAllocHandle protectedBlob, out uint protectedBlobLength );

    [DllImport( "ncrypt.dll" )]
    internal static extern int NCryptUnprotectSecret( IntPtr descriptor, uint flags, byte[] protectedBlob, uint protectedBlobLength, IntPtr memoryParameters, IntPtr window, out LocalAllocHandle data, out uint dataLength );
}
