using System.Runtime.InteropServices;

namespace WelbeRia.PowerSyncPro.Agents.Win32
{
    public static class NativeMethods
    {
        private const int ERROR_NOT_SUPPORTED = 50;

        /// <summary>
        /// Field order and types follow the native join information layout, because the pointer
        /// from NetGetAadJoinInformation is marshalled onto this struct field by field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DSREG_JOIN_INFO
        {
            public int JoinType;
            public nint JoinCertificate;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string DeviceId;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string IdpDomain;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string TenantId;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string JoinUserEmail;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string TenantDisplayName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string MdmEnrollmentUrl;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string MdmTermsOfUseUrl;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string MdmComplianceUrl;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserSettingSyncUrl;
            public nint UserInfo;
        }

        /// <summary>
        /// Off Windows there is no netapi32 and no cloud-directory join: the call reports
        /// ERROR_NOT_SUPPORTED, which callers treat as any other failure.
        /// </summary>
        public static int NetGetAadJoinInformation(string pcszTenantId, out nint ppJoinInfo)
        {
            ppJoinInfo = 0;
            return OperatingSystem.IsWindows() ? NetGetAadJoinInformationNative(pcszTenantId, out ppJoinInfo) : ERROR_NOT_SUPPORTED;
        }

        [DllImport("netapi32.dll", EntryPoint = "NetGetAadJoinInformation", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int NetGetAadJoinInformationNative([MarshalAs(UnmanagedType.LPWStr)] string pcszTenantId, out nint ppJoinInfo);

        [DllImport("netapi32.dll", EntryPoint = "NetFreeAadJoinInformation", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void NetFreeAadJoinInformation(nint pJoinInfo);
    }
}
