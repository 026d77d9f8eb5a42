// Stand-in for the Windows pipe access control off Windows: System.IO.Pipes.PipeSecurity, PipeAccessRule,
// PipeAccessRights and NamedPipeServerStreamAcl, and the well-known-SID constructor of
// System.Security.Principal.SecurityIdentifier, all of which throw PlatformNotSupportedException on
// Linux. A program compiles this file as source off Windows, so these types win over the framework's
// (warning CS0436). A named pipe here is a Unix domain socket (Path.GetTempPath()/CoreFxPipe_<name>):
// it takes no network callers at all, and a rule that lets the authenticated users read and write
// opens the socket file to every local user.
using System.Security.AccessControl;
using System.Security.Principal;

namespace System.Security.Principal
{
    public enum WellKnownSidType
    {
        NetworkSid = 9,
        AuthenticatedUserSid = 17,
    }

    public sealed class SecurityIdentifier
    {
        public SecurityIdentifier(WellKnownSidType sidType, SecurityIdentifier? domainSid)
        {
            Value = sidType switch
            {
                WellKnownSidType.NetworkSid => "S-1-5-2",
                WellKnownSidType.AuthenticatedUserSid => "S-1-5-11",
                _ => throw new ArgumentOutOfRangeException(nameof(sidType)),
            };
        }

        public string Value { get; }

        public override string ToString() => Value;
    }
}

namespace System.IO.Pipes
{
    [Flags]
    public enum PipeAccessRights
    {
        ReadWrite = 0x2019B,
        FullControl = 0x1F019F,
    }

    public sealed class PipeAccessRule
    {
        public PipeAccessRule(SecurityIdentifier identity, PipeAccessRights rights, AccessControlType type)
        {
            IdentityReference = identity;
            PipeAccessRights = rights;
            AccessControlType = type;
        }

        public SecurityIdentifier IdentityReference { get; }
        public PipeAccessRights PipeAccessRights { get; }
        public AccessControlType AccessControlType { get; }
    }

    public sealed class PipeSecurity
    {
        private readonly List<PipeAccessRule> _rules = new List<PipeAccessRule>();

        public void AddAccessRule(PipeAccessRule rule) => _rules.Add(rule);

        /// <summary>True when a rule lets the authenticated users (every local user here) read and write.</summary>
        internal bool OpensToAllLocalUsers() => _rules.Any(r =>
            r.IdentityReference.Value == new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Value
            && r.AccessControlType == AccessControlType.Allow
            && (r.PipeAccessRights & PipeAccessRights.ReadWrite) == PipeAccessRights.ReadWrite);
    }

    public static class NamedPipeServerStreamAcl
    {
        public static NamedPipeServerStream Create(string pipeName, PipeDirection direction, int maxNumberOfServerInstances,
            PipeTransmissionMode transmissionMode, PipeOptions options, int inBufferSize, int outBufferSize,
            PipeSecurity? pipeSecurity)
        {
            var server = new NamedPipeServerStream(pipeName, direction, maxNumberOfServerInstances, transmissionMode,
                options, inBufferSize, outBufferSize);
            if (pipeSecurity != null && pipeSecurity.OpensToAllLocalUsers() && !OperatingSystem.IsWindows())
            {
                var socketPath = Path.IsPathRooted(pipeName) ? pipeName : Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName);
                File.SetUnixFileMode(socketPath, UnixFileMode.UserRead | UnixFileMode.UserWrite |
                    UnixFileMode.GroupRead | UnixFileMode.GroupWrite | UnixFileMode.OtherRead | UnixFileMode.OtherWrite);
            }
            return server;
        }
    }
}
