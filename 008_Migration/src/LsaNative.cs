using System.Runtime.InteropServices;
using Migration;

/// <summary>
/// advapi32 LSA policy calls of the user-rights steps (UserRightsManager), Windows only; and the
/// folder the agent leaves behind when it cannot delete its own folder (AgentUninstaller).
/// </summary>
internal static class LsaNative
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct LsaUnicodeString
    {
        public ushort Length;
        public ushort MaximumLength;
        public IntPtr Buffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct LsaObjectAttributes
    {
        public int Length;
        public IntPtr RootDirectory;
        public IntPtr ObjectName;
        public uint Attributes;
        public IntPtr SecurityDescriptor;
        public IntPtr SecurityQualityOfService;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct LsaEnumerationInformation
    {
        public LsaUnicodeString Name;
        public long LocalValue;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct LsaAccountInformation
    {
        public IntPtr Sid;
    }

    [DllImport("advapi32.dll")]
    internal static extern uint LsaOpenPolicy(ref LsaUnicodeString systemName, ref LsaObjectAttributes objectAttributes, int desiredAccess, out IntPtr policyHandle);

    [DllImport("advapi32.dll")]
    internal static extern uint LsaClose(IntPtr policyHandle);

    [DllImport("advapi32.dll")]
    internal static extern uint LsaAddAccountRights(IntPtr policyHandle, byte[] accountSid, LsaUnicodeString[] userRights, uint countOfRights);

    [DllImport("advapi32.dll")]
    internal static extern uint LsaRemoveAccountRights(IntPtr policyHandle, byte[] accountSid, bool allRights, LsaUnicodeString[] userRights, uint countOfRights);

    [DllImport("advapi32.dll")]
    internal static extern uint LsaEnumeratePrivileges(IntPtr policyHandle, ref IntPtr enumerationContext, out IntPtr buffer, uint preferredMaximumLength, out uint countReturned);

    [DllImport("advapi32.dll")]
    internal static extern uint LsaEnumerateAccountsWithUserRight(IntPtr policyHandle, LsaUnicodeString[] userRight, out IntPtr buffer, out int countReturned);

    [DllImport("advapi32.dll")]
    internal static extern uint LsaFreeMemory(IntPtr buffer);

    [DllImport("advapi32.dll")]
    internal static extern int LsaNtStatusToWinError(uint status);

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern bool ConvertSidToStringSid(IntPtr sid, out IntPtr stringSid);

    [DllImport("kernel32.dll")]
    internal static extern IntPtr LocalFree(IntPtr memory);

    /// <summary>
    /// Creates the folder (and its parents) and, on Windows, lets the given SID (or the Users group)
    /// have the given access to it.
    /// </summary>
    internal static void CreateRelevantDirectories(string path, string sid, Permissions permissions)
    {
        var directory = Directory.CreateDirectory(path);
        if (!OperatingSystem.IsWindows()) return;
        var identity = sid != null
            ? new System.Security.Principal.SecurityIdentifier(sid)
            : new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null);
        var rights = (permissions & Permissions.Execute) != 0 ? System.Security.AccessControl.FileSystemRights.ReadAndExecute : System.Security.AccessControl.FileSystemRights.Read;
        var security = directory.GetAccessControl();
        security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(identity, rights,
            System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
            System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow));
        directory.SetAccessControl(security);
    }
}
