/*
 * SafeHandle for a native buffer that is freed with LocalFree. A zero pointer is invalid, and
 * release succeeds when LocalFree returns zero.
 */
using System.Runtime.InteropServices;

namespace WelbeRia.PowerSyncPro.Encryption.DPAPI;

sealed class LocalAllocHandle : SafeHandle
{
    LocalAllocHandle() : base( IntPtr.Zero, true ) { }

    public override bool IsInvalid => handle == IntPtr.Zero;

    protected override bool ReleaseHandle()
    {
        return NativeMethods.LocalFree( handle ) == IntPtr.Zero;
    }
}
