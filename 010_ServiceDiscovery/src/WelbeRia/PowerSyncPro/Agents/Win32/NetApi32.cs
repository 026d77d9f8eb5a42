using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace WelbeRia.PowerSyncPro.Agents.Win32
{
    public static class NetApi32
    {
        /// <summary>
        /// Gets the Azure AD join information for the local device.
        /// </summary>
        /// <param name="handleInfo">Method to call to handle the join information.</param>
        /// <returns>Windows win32 error number</returns>
        public static int GetAzureAdJoinInformation(Action<NativeMethods.DSREG_JOIN_INFO> handleInfo)
        {
            // A null tenant id asks for the join information of the device itself.
            int retVal = NativeMethods.NetGetAadJoinInformation(pcszTenantId: null,
                                                                ppJoinInfo: out nint joinInfo);
            // On a nonzero error the handler is never called and no free is attempted.
            if (retVal != 0)
            {
                return retVal;
            }

            // The handler gets a managed copy of the structure, read before the native buffer is
            // freed.
            var deviceJoinInfo = Marshal.PtrToStructure<NativeMethods.DSREG_JOIN_INFO>(joinInfo);
            handleInfo(deviceJoinInfo);

            NativeMethods.NetFreeAadJoinInformation(joinInfo);

            return retVal;
        }
    }
}
