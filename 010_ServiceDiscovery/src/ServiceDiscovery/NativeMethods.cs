/*
 * Declares P/Invoke bindings to netapi32 for reading a device's Azure AD join information, with
 * structs whose sequential field order has to match the native layouts. NetGetAadJoinInformation
 * returns an integer status and writes out a pointer to a native block shaped like
 * NativeStructInfo. From that block, UserInfoPointer leads on to a block shaped like UserInfo.
 * Once reading is done, the same pointer goes to NetFreeAadJoinInformation, because the memory was
 * allocated natively.
 */
namespace ServiceDiscovery
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    [ExcludeFromCodeCoverage]
    public static class NativeMethods
    {

        /// <summary>
        /// CharSet.Unicode with LPWStr makes each string field a pointer to a UTF-16 string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct UserInfo
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserEmail;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserKeyId;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserKeyName;
        }

        /// <summary>
        /// These values correspond to the integer JoinType field in NativeStructInfo, which can be
        /// cast to this enum.
        /// </summary>
        public enum JoinType : int
        {
            Unknown = 0,
            DeviceJoin = 1,
            WorkplaceJoin = 2,
        }

        /// <summary>
        /// A C# struct without a StructLayout attribute is still laid out sequentially by default.
        /// </summary>
        internal struct CertContext
        {

            public uint CertEncodingType;

            public byte CertEncoded;

            public uint CertEncodedLength;

            public IntPtr CertInfo;
            public IntPtr CertStore;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NativeStructInfo
        {
            public int JoinType;
            /// <summary>
            /// Holds a native pointer to the join certificate's context rather than a managed
            /// certificate object.
            /// </summary>
            public IntPtr JoinCertificate;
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
            /// <summary>
            /// Points to a native block shaped like the UserInfo struct.
            /// </summary>
            public IntPtr UserInfoPointer;
        }

        /// <summary>
        /// Releases the block from NetGetAadJoinInformation, after which the pointers inside it,
        /// such as JoinCertificate and UserInfoPointer, no longer refer to valid memory.
        /// </summary>
        [DllImport("netapi32.dll", EntryPoint = "NetFreeAadJoinInformation", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern void NetFreeAadJoinInformation(IntPtr joinInfo);

        /// <summary>
        /// Returns an HRESULT-style status with zero for success, and any non-zero joinInfo it
        /// writes must later be released with NetFreeAadJoinInformation.
        /// </summary>
        [DllImport("netapi32.dll", EntryPoint = "NetGetAadJoinInformation", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int NetGetAadJoinInformation([MarshalAs(UnmanagedType.LPWStr)] string tenantId, out IntPtr joinInfo);
    }
}
