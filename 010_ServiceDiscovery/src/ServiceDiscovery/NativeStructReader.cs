/*
 * Fetches Azure AD join information via a native call, hands the marshalled struct to a callback,
 * then frees the native buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace ServiceDiscovery
{
    public static class NativeStructReader
    {
        public static int ReadNativeStruct(Action<NativeMethods.NativeStructInfo> rpcallback)
        {
            int err;
            nint paramsPtr;
            err = NativeMethods.NetGetAadJoinInformation(null, out paramsPtr);
            // On a nonzero status the callback never runs and that status is returned.
            if (err != 0)
            {
                return err;
            }
            var @params = Marshal.PtrToStructure<NativeMethods.NativeStructInfo>(paramsPtr);
            rpcallback(@params);
            NativeMethods.NetFreeAadJoinInformation(paramsPtr);
            return err;
        }
    }
}
