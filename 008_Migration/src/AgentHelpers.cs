using System.Security.Principal;
using System.Text.RegularExpressions;
using WelbeRia.PowerSyncPro;

namespace Migration
{
    // The other names the agent's classes log under, pointing at ILoggingContext's own members.
    public static class LoggingContextExtensions
    {
        public static void ReportError(this ILoggingContext context, Exception exception, string message, params object[] args) => context.LogError(exception, message, args);
        public static void ReportError(this ILoggingContext context, string message, params object[] args) => context.LogError(message, args);
        public static void Error(this ILoggingContext context, Exception exception, string message, params object[] args) => context.LogError(exception, message, args);
        public static void Exception(this ILoggingContext context, Exception exception, string message, params object[] args) => context.LogError(exception, message, args);
        public static void ReportWarning(this ILoggingContext context, string message, params object[] args) => context.LogWarning(message, args);
        public static void ReportWarning(this ILoggingContext context, Exception exception, string message, params object[] args) => context.LogWarning(exception, message, args);
        public static void Warning(this ILoggingContext context, string message, params object[] args) => context.LogWarning(message, args);
        public static void Warn(this ILoggingContext context, string message, params object[] args) => context.LogWarning(message, args);
        public static void LogInformation(this ILoggingContext context, string message, params object[] args) => context.ReportInfo(message, args);
        public static void Info(this ILoggingContext context, string message, params object[] args) => context.ReportInfo(message, args);
        public static ILoggingContext ForSection(this ILoggingContext context, string name) => context.WithName(name);
        public static ILoggingContext ForStep(this ILoggingContext context, string name) => context.WithName(name);
    }

    // "No value": a SID or name with no translation.
    internal static class LabelText
    {
        internal static readonly string Label = null;
    }

    internal static class EnumDisplay
    {
        internal static string ToDisplayName(Enum value) => value.GetDisplayName() ?? value.ToString();
    }

    // Set once the host begins to stop (Program).
    internal static class ApplicationLifecycle
    {
        internal static bool IsStopping { get; set; }
    }

    internal static class ConfigFlags
    {
        internal static bool IsStopping => ApplicationLifecycle.IsStopping;

        internal static bool IsMigrationComplete => ApplicationLifecycle.IsStopping;
    }

    internal static class ErrorHandler
    {
        internal static void OnError(Exception exception) => Console.Error.WriteLine(exception.Message);
    }

    internal static class SidStringValidator
    {
        private static readonly Regex SidPattern = new(@"^S-1-\d+(-\d+)+$", RegexOptions.IgnoreCase);

        internal static bool IsValid(string sid) => sid != null && SidPattern.IsMatch(sid);

        internal static bool IsValidWindowsSid(string sid) => IsValid(sid);

        // A domain account: S-1-5-21-<three sub-authorities>-<rid>.
        internal static bool IsDomainSid(string sid) => IsValid(sid) && sid.StartsWith("S-1-5-21-", StringComparison.OrdinalIgnoreCase) && sid.Split('-').Length == 8;

        // True when the SID lies in the domain of the given domain SID.
        internal static bool CompareSidStrings(string sid, string domainSid) =>
            IsValid(sid) && !string.IsNullOrEmpty(domainSid) && sid.StartsWith(domainSid + "-", StringComparison.OrdinalIgnoreCase);

        internal static string ToAccountName(string sid)
        {
            try
            {
                return new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Migration
{
    internal static partial class PrivilegeHelper
    {
        // True on a server edition of Windows (ProductType ServerNT or LanmanNT); never elsewhere.
        internal static bool HasPrivilege()
        {
            if (!OperatingSystem.IsWindows()) return false;
            var productType = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType", "WinNT") as string;
            return !string.Equals(productType, "WinNT", StringComparison.OrdinalIgnoreCase);
        }
    }
}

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
    internal static class StringNotEqual
    {
        internal static bool NotEqual(string a, string b) => !string.Equals(a, b);
    }

    internal static class ByteArrayComparer
    {
        internal static bool AreEqual<T>(T[] a, T[] b) => a == b || (a != null && b != null && a.SequenceEqual(b));

        internal static bool SequenceEqual<T>(T[] a, T[] b) => AreEqual(a, b);
    }
}

namespace Migration
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    internal static class RegistryAclHelper
    {
        internal static bool SubKeyExists(Microsoft.Win32.RegistryKey key, string name)
        {
            using var subKey = key.OpenSubKey(name);
            return subKey != null;
        }
    }

    // advapi32 hive loading (Windows only).
    internal static class NativeDevice
    {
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

        internal static string NotifyPath => Path.Combine(AppContext.BaseDirectory, "WelbeRia.PowerSyncPro.MigrationAgent.Notify.exe");
    }
}

namespace Migration
{
    // Marks the agent's long-lived services: ServiceRegistration registers them as singletons.
    [AttributeUsage(AttributeTargets.Class)]
    public class HostedServiceAttribute : Attribute
    {
    }
}
