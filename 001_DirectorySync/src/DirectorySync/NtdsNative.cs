using System;
using System.Runtime.InteropServices;

namespace DirectorySync
{
    using System;
    using System.Runtime.InteropServices;

    internal class NtdsNative
    {
        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint DsMakePasswordCredentials(
            [MarshalAs(UnmanagedType.LPWStr)] string User,
            [MarshalAs(UnmanagedType.LPWStr)] string Domain,
            [MarshalAs(UnmanagedType.LPWStr)] string Password,
            out IntPtr authIdentity);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void DsFreePasswordCredentials(IntPtr authIdentity);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint DsBindWithCred([MarshalAs(UnmanagedType.LPWStr)] string DomainController,
            [MarshalAs(UnmanagedType.LPWStr)] string dnsDomainName,
            IntPtr authIdentity, out IntPtr directoryHandle);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint DsUnBind(IntPtr directoryHandle);

        [DllImport("ntdsapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint DsAddSidHistory(IntPtr directoryHandle,
            uint flags, [MarshalAs(UnmanagedType.LPWStr)] string sourceDomain
            , [MarshalAs(UnmanagedType.LPWStr)] string sourcePrincipal
            , [MarshalAs(UnmanagedType.LPWStr)] string sourceDomainController
            , IntPtr sourceDomainCredentials,
            [MarshalAs(UnmanagedType.LPWStr)] string destinationDomain,
            [MarshalAs(UnmanagedType.LPWStr)] string destinationPrincipal);
    }
}
