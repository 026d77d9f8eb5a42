namespace Migration
{
    internal static class DomainUserLookup
    {
        // Fills the harvested profile from the domain account with this SID.
        internal static void PopulateUser(System.DirectoryServices.AccountManagement.PrincipalContext context, string sid, HarvestEntry user)
        {
            var principal = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(context, System.DirectoryServices.AccountManagement.IdentityType.Sid, sid);
            if (principal == null) return;
            user.UserName = principal.Name;
            user.AgentDomain = context.Name;
        }
    }
}

namespace Migration
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    internal static class RegistryAclHelper
    {
        private const string ServicesKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\";

        // The account a Windows service logs on as (its ObjectName).
        internal static string GetUsernameOfService(string serviceName)
            => Microsoft.Win32.Registry.GetValue(ServicesKey + serviceName, "ObjectName", string.Empty) as string ?? string.Empty;

        // Changes the account a Windows service logs on as; its password is left as it is.
        internal static void ChangeUsernameOnService(string serviceName, string userName)
            => Microsoft.Win32.Registry.SetValue(ServicesKey + serviceName, "ObjectName", userName, Microsoft.Win32.RegistryValueKind.String);

        // The computer's name as it will be after the next restart (a pending rename included).
        internal static string GetValue()
            => Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\ComputerName\ComputerName", "ComputerName", null) as string ?? Environment.MachineName;

        // True when the sub key can be opened for writing (and so deleted) as things are.
        internal static bool HasSubKeyPermissions(Microsoft.Win32.RegistryKey key, string name)
        {
            try
            {
                using var subKey = key.OpenSubKey(name, true);
                return subKey != null;
            }
            catch (System.Security.SecurityException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        // Gives the current user full control of the sub key (taking ownership needs SeTakeOwnershipPrivilege).
        internal static void GrantFullControl(Microsoft.Win32.RegistryKey key, string name)
        {
            var user = System.Security.Principal.WindowsIdentity.GetCurrent().User;
            using var subKey = key.OpenSubKey(name, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.ChangePermissions | System.Security.AccessControl.RegistryRights.TakeOwnership);
            var security = subKey.GetAccessControl();
            security.SetOwner(user);
            security.AddAccessRule(new System.Security.AccessControl.RegistryAccessRule(user, System.Security.AccessControl.RegistryRights.FullControl,
                System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow));
            subKey.SetAccessControl(security);
        }

        internal static bool SubKeyExists(Microsoft.Win32.RegistryKey key, string name)
        {
            using var subKey = key.OpenSubKey(name);
            return subKey != null;
        }

        // Registry keys cannot be renamed: the sub key is copied under the new name, then deleted.
        internal static void RenameSubKey(Microsoft.Win32.RegistryKey parent, string name, string newName)
        {
            using (var source = parent.OpenSubKey(name))
            using (var target = parent.CreateSubKey(newName, true))
                CopyKey(source, target);
            parent.DeleteSubKeyTree(name, false);
        }

        // Renames an opened key within its parent (opened again for writing from the key's full name).
        internal static void RenameKey(Microsoft.Win32.RegistryKey key, string newName)
        {
            var first = key.Name.IndexOf('\\');
            var last = key.Name.LastIndexOf('\\');
            var root = key.Name.Substring(0, first) switch
            {
                "HKEY_LOCAL_MACHINE" => Microsoft.Win32.Registry.LocalMachine,
                "HKEY_USERS" => Microsoft.Win32.Registry.Users,
                "HKEY_CURRENT_USER" => Microsoft.Win32.Registry.CurrentUser,
                _ => Microsoft.Win32.Registry.ClassesRoot
            };
            using var parent = root.OpenSubKey(key.Name.Substring(first + 1, last - first - 1), true);
            RenameSubKey(parent, key.Name.Substring(last + 1), newName);
        }

        private static void CopyKey(Microsoft.Win32.RegistryKey source, Microsoft.Win32.RegistryKey target)
        {
            foreach (var valueName in source.GetValueNames())
                target.SetValue(valueName, source.GetValue(valueName, null, Microsoft.Win32.RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(valueName));
            foreach (var subKeyName in source.GetSubKeyNames())
            {
                using var sourceSubKey = source.OpenSubKey(subKeyName);
                using var targetSubKey = target.CreateSubKey(subKeyName, true);
                CopyKey(sourceSubKey, targetSubKey);
            }
        }
    }

    // advapi32 hive loading, netapi32 domain join, shell32 known folders (Windows only).
    internal static class NativeDevice
    {
        [Flags]
        internal enum JoinOptions : uint
        {
            JoinDomain = 0x1,
            AccountCreate = 0x2,
            JoinIfJoined = 0x20,
            // The computer was renamed before the join (NETSETUP_JOIN_WITH_NEW_NAME).
            ExtraOption = 0x400
        }

        [Flags]
        internal enum ProvisionFlags : uint
        {
            OnlineCaller = 0x40000000
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int NetJoinDomain(string server, string domain, string accountOu, string account, string password, JoinOptions options);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern uint NetRequestOfflineDomainJoin(byte[] provisionBinData, uint provisionBinDataSize, ProvisionFlags options, string windowsPath);

        internal static uint RequestOfflineDomainJoin(byte[] package, uint size, ProvisionFlags options, string windowsPath, int reserved)
            => NetRequestOfflineDomainJoin(package, size, options, windowsPath);

        [Flags]
        internal enum SecurityInformationFlags : uint
        {
            OWNER_SECURITY_INFORMATION = 0x1,
            GROUP_SECURITY_INFORMATION = 0x2,
            DACL_SECURITY_INFORMATION = 0x4,
            SACL_SECURITY_INFORMATION = 0x8
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct ShareInfo502
        {
            public string NetName;
            public uint Type;
            public string Remark;
            public uint Permissions;
            public uint MaxUses;
            public uint CurrentUses;
            public string Path;
            public string Password;
            public uint Reserved;
            public IntPtr SecurityDescriptor;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct ShareInfo1501
        {
            public uint Reserved;
            public IntPtr SecurityDescriptor;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int NetShareGetInfo(string serverName, string netName, int level, out IntPtr buffer);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int NetShareSetInfo(string serverName, string netName, int level, ref ShareInfo1501 buffer, out uint parameterError);

        [DllImport("netapi32.dll")]
        internal static extern int NetApiBufferFree(IntPtr buffer);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool ConvertSecurityDescriptorToStringSecurityDescriptor(IntPtr securityDescriptor, uint revision, SecurityInformationFlags information, out string stringSecurityDescriptor, out uint length);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool ConvertStringSecurityDescriptorToSecurityDescriptor(string stringSecurityDescriptor, uint revision, out IntPtr securityDescriptor, out UIntPtr size);

        [DllImport("kernel32.dll")]
        internal static extern IntPtr LocalFree(IntPtr memory);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath(ref Guid id, uint flags, IntPtr token, out IntPtr path);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SHSetKnownFolderPath(ref Guid id, uint flags, IntPtr token, string path);

        internal static string GetKnownFolderPath(Guid id, uint flags, int token)
        {
            var result = SHGetKnownFolderPath(ref id, flags, new IntPtr(token), out var pointer);
            if (result != 0) throw Marshal.GetExceptionForHR(result);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pointer);
            }
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int RegLoadKey(uint hKey, string lpSubKey, string lpFile);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int RegUnLoadKey(uint hKey, string lpSubKey);

        [DllImport("advapi32.dll")]
        internal static extern int RegFlushKey(IntPtr hKey);
    }

    internal static partial class PrivilegeHelper
    {
        private const uint TokenAdjustPrivileges = 0x20, TokenQuery = 0x8, SePrivilegeEnabled = 0x2;

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokenPrivileges
        {
            public int Count;
            public long Luid;
            public uint Attributes;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAll, ref TokenPrivileges newState, int length, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        // Enables (disable = false) or disables a privilege of the process token; false where there are none.
        internal static bool AdjustPrivilege(IntPtr processHandle, string privilege, bool disable)
        {
            if (!OperatingSystem.IsWindows()) return false;
            if (!OpenProcessToken(processHandle, TokenAdjustPrivileges | TokenQuery, out var token)) return false;
            try
            {
                var state = new TokenPrivileges { Count = 1, Attributes = disable ? 0 : SePrivilegeEnabled };
                return LookupPrivilegeValue(null, privilege, out state.Luid)
                       && AdjustTokenPrivileges(token, false, ref state, 0, IntPtr.Zero, IntPtr.Zero);
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }

    // Starts the user-session program (the Notify executable) for a session. Off Windows the
    // session is the agent's own display session, and a .exe runs under Mono.
    internal static class SessionProcessLauncher
    {
        internal static Process StartProcessInSession(int sessionId, string path, string args)
        {
            path ??= NotifyPath;
            var startInfo = !OperatingSystem.IsWindows() && path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                ? new ProcessStartInfo("mono", $"\"{path}\" {args}")
                : new ProcessStartInfo(path, args);
            startInfo.UseShellExecute = false;
            return Process.Start(startInfo);
        }

        // Ends the processes of that name (in every session when sessionId is null); true when one was running.
        internal static bool KillProcessesByName(string name, int? sessionId)
        {
            var found = false;
            foreach (var process in Process.GetProcessesByName(name))
            {
                using (process)
                {
                    if (sessionId == null || process.SessionId == sessionId)
                    {
                        found = true;
                        try { process.Kill(); } catch (Exception) { }
                    }
                }
            }

            return found;
        }

        internal static string NotifyPath => Path.Combine(AppContext.BaseDirectory, "WelbeRia.PowerSyncPro.MigrationAgent.Notify.exe");
    }
}

namespace Migration
{
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Runs code as the account of a Windows service (the SQL Server steps connect to the server as its
    /// own service account): the service process's token is duplicated and impersonated.
    /// </summary>
    internal static class PrivilegeHelper2
    {
        private const uint ProcessQueryLimitedInformation = 0x1000, TokenDuplicate = 0x2, TokenQuery = 0x8, TokenImpersonate = 0x4;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint access, bool inherit, int processId);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateToken(IntPtr token, int impersonationLevel, out SafeAccessTokenHandle duplicate);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        internal static void EnableImpersonatePrivilege()
        {
            if (OperatingSystem.IsWindows() && !PrivilegeHelper.AdjustPrivilege(System.Diagnostics.Process.GetCurrentProcess().Handle, "SeImpersonatePrivilege", false))
            {
                throw new UnauthorizedAccessException("SeImpersonatePrivilege could not be enabled");
            }
        }

        internal static async Task<T> RunAsServiceAsync<T>(string serviceName, Func<Task<T>> action)
        {
            if (!OperatingSystem.IsWindows())
            {
                return await action();
            }

            using var searcher = new ManagementObjectSearcher($"SELECT ProcessId FROM Win32_Service WHERE Name = '{serviceName.Replace("'", "''")}'");
            var processId = searcher.Get().Cast<ManagementObject>().Select(s => Convert.ToInt32(s["ProcessId"])).FirstOrDefault();
            if (processId == 0)
            {
                throw new InvalidOperationException($"Service {serviceName} is not running");
            }

            var process = OpenProcess(ProcessQueryLimitedInformation, false, processId);
            if (process == IntPtr.Zero || !OpenProcessToken(process, TokenDuplicate | TokenQuery | TokenImpersonate, out var token))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                // SecurityImpersonation = 2
                if (!DuplicateToken(token, 2, out var duplicate))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                using (duplicate)
                {
                    return await WindowsIdentity.RunImpersonatedAsync(duplicate, action);
                }
            }
            finally
            {
                CloseHandle(token);
                CloseHandle(process);
            }
        }
    }
}
