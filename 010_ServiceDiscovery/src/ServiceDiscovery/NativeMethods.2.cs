/*
 * Declares P/Invoke bindings to netapi32 for reading a device's Azure AD join information, plus
 * structs whose sequential field order must match the native layouts. NetGetAadJoinInformation
 * returns an integer status and writes out a pointer to a natively allocated block laid out like
 * NativeStructInfo. That block can be read as NativeStructInfo, and its UserInfoPointer leads in
 * turn to a UserInfo block. The same pointer must then be passed to NetFreeAadJoinInformation.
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
        /// CharSet.Unicode together with LPWStr makes each string field a pointer to a UTF-16
        /// string.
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
        /// The values match the integer JoinType field of NativeStructInfo, so that field can be
        /// cast to this enum.
        /// </summary>
        public enum JoinType : int
        {
            Unknown = 0,
            DeviceJoin = 1,
            WorkplaceJoin = 2,
        }

        /// <summary>
        /// Without a StructLayout attribute, a C# struct is still laid out sequentially by default.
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
            /// A native pointer to the join certificate's context, not a managed certificate
            /// object.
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
            /// Points to a native block that matches the UserInfo struct.
            /// </summary>
            public IntPtr UserInfoPointer;
        }

        /// <summary>
        /// Releases the block returned by NetGetAadJoinInformation; pointers inside it, such as
        /// JoinCertificate and UserInfoPointer, are not valid afterwards.
        /// </summary>
        [DllImport("netapi32.dll", EntryPoint = "NetFreeAadJoinInformation", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern void NetFreeAadJoinInformation(IntPtr joinInfo);

        /// <summary>
        /// Returns an HRESULT-style status where zero means success, and joinInfo must be released
        /// with NetFreeAadJoinInformation whenever it is non-zero.
        /// </summary>
        [DllImport("netapi32.dll", EntryPoint = "NetGetAadJoinInformation", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int NetGetAadJoinInformation([MarshalAs(UnmanagedType.LPWStr)] string tenantId, out IntPtr joinInfo);
    }
}
