using System.Security.Principal;
using System.Runtime.InteropServices;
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
        public static void ReportFailure(this ILoggingContext context, Exception exception, string message, params object[] args) => context.LogError(exception, message, args);
        public static void Exception(this ILoggingContext context, Exception exception, string message, params object[] args) => context.LogError(exception, message, args);
        public static void ReportWarning(this ILoggingContext context, string message, params object[] args) => context.LogWarning(message, args);
        public static void ReportWarning(this ILoggingContext context, Exception exception, string message, params object[] args) => context.LogWarning(exception, message, args);
        public static void Warning(this ILoggingContext context, string message, params object[] args) => context.LogWarning(message, args);
        public static void Warn(this ILoggingContext context, string message, params object[] args) => context.LogWarning(message, args);
        public static void LogInformation(this ILoggingContext context, string message, params object[] args) => context.ReportInfo(message, args);
        public static void Info(this ILoggingContext context, string message, params object[] args) => context.ReportInfo(message, args);
        public static ILoggingContext ForSection(this ILoggingContext context, string name) => context.WithName(name);
        public static bool IsEnabled(this ILoggingContext context, Microsoft.Extensions.Logging.LogLevel level) => context.Logger.IsEnabled(level);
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

        // The value that follows a switch on the command line ("-runbook-available-notification <id>").
        internal static string GetArgumentValue(string[] args, string name)
        {
            var index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length && !args[index + 1].StartsWith("/") ? args[index + 1] : null;
        }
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

        internal static bool IsSid(string sid) => IsValid(sid);

        internal static bool IsValidSid(string sid, out string errorMessage)
        {
            errorMessage = IsValid(sid) ? null : $"'{sid}' is not a valid SID";
            return errorMessage == null;
        }

        // An account SID another directory can hold a counterpart of (S-1-5-21-...), unlike well-known SIDs.
        internal static bool IsTranslatable(string sid) => IsDomainSid(sid);

        // A built-in local group or account of the machine (S-1-5-32-...).
        internal static bool IsLocalSid(string sid) => IsValid(sid) && sid.StartsWith("S-1-5-32-", StringComparison.OrdinalIgnoreCase);

        internal static byte[] ToBinarySid(string sid)
        {
            var identifier = new SecurityIdentifier(sid);
            var bytes = new byte[identifier.BinaryLength];
            identifier.GetBinaryForm(bytes, 0);
            return bytes;
        }

        internal static SecurityIdentifier ToSecurityIdentifier(string sid) => IsValid(sid) ? new SecurityIdentifier(sid) : null;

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
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);

        // Brings a prompt's window to the front of the user's desktop (Windows; elsewhere the window manager decides).
        internal static void ApplyHandleAccess(IntPtr handle)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) SetForegroundWindow(handle);
        }

        // True on a server edition of Windows (ProductType ServerNT or LanmanNT); never elsewhere.
        internal static bool HasPrivilege()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return false;
            var productType = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType", "WinNT") as string;
            return !string.Equals(productType, "WinNT", StringComparison.OrdinalIgnoreCase);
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
    // Marks the agent's long-lived services: ServiceRegistration registers them as singletons.
    [AttributeUsage(AttributeTargets.Class)]
    public class HostedServiceAttribute : Attribute
    {
    }
}

namespace Migration
{
    internal static class FileSystemHelpers
    {
        // Deletes what it can; false when the folder (or something in it) could not be removed.
        internal static bool TryDeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path)) Directory.Delete(path, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Moves a file, creating the target folder; false when it could not be moved.
        internal static bool MoveFile(string source, string target)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Move(source, target);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static bool TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path)) File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
