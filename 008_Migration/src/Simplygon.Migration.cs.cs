/*
 * Declares process-wide static slots and the contracts that migration components implement, with
 * no behaviour of their own. Each holder class exposes one mutable static field that starts as
 * null, so code that reads it depends on something assigning it first. The interfaces only fix the
 * signatures through which runbooks, logging contexts, repositories and stores pass between
 * implementations.
 */
#pragma warning disable
namespace Migration
{
    internal sealed class JsonOptionsHolder
    {
        internal static System.Text.Json.JsonSerializerOptions JsonOptions;
    }
    internal sealed class CredentialsHolder
    {
        internal static Grpc.Core.CallCredentials Credentials;
    }
    internal sealed class RsaHolder
    {
        internal static System.Security.Cryptography.RSA Rsa;
    }
    internal interface IRequestValidator
    {
        bool Validate(string source, string name, string target, string value);
        void Apply(ILoggingContext context);
    }
    public interface IEventPublisher
    {
        void Publish(MigrationMode mode, bool enabled, ILoggingContext context, IDocumentRepository repository, IRunbookStore store);
    }
    internal sealed class RowsHolder
    {
        /// <summary>
        /// One enumerator shared through a static field is single-pass. MoveNext must return true
        /// before Current is read, and whichever caller advances it moves the position for every
        /// other reader.
        /// </summary>
        internal static System.Collections.Generic.IEnumerator<System.ValueTuple<string, string, System.Collections.Generic.Dictionary<string, object>>> Rows;
    }
    internal sealed class IdentityHolder
    {
        internal static System.Security.Principal.SecurityIdentifier Identity;
    }
    internal sealed class CultureHolder
    {
        internal static System.Globalization.CultureInfo Culture;
    }
    internal interface IAsyncProcessor
    {
        System.Threading.Tasks.Task<bool> TryProcessAsync(Runbook runbook, DomainJoinRunbook2 domainJoinRunbook, bool force, ILoggingContext context);
        System.Threading.Tasks.Task<bool> TryHandleAsync(Runbook runbook, DomainJoinRunbook2 domainJoinRunbook, ILoggingContext context);
    }
    internal interface IDispatcher
    {
        void Dispatch(Runbook runbook, ILoggingContext context);
        void Send(ImageFormat format, string fileName, byte[] data, Runbook runbook, ILoggingContext context);
    }
    /// <summary>
    /// Each value is a distinct power of two, so members combine with bitwise OR. For example, Read
    /// | Write | Delete gives 11, and HasFlag or a mask tests a single bit.
    /// </summary>
    [System.Flags]
    public enum Permissions : int
    {
        Read = 1,
        Write = 2,
        Execute = 4,
        Delete = 8,
        Admin = 16,
        Share = 32,
    }
    public interface ITopicClient
    {
        void AddTopics(System.Collections.Generic.IEnumerable<string> topics, Runbook runbook);
        void Flush(IAccountStore accountStore, System.Threading.CancellationToken cancellationToken);
        void Connect();
        void Remove(string name);
        void Reset();
    }
    internal sealed class RequestHolder
    {
        internal static Runbook Request;
    }
    public interface IStateful
    {
        WelbeRia.PowerSyncPro.MigrationAgent.AgentService.State CurrentState { get; set; }
        event System.EventHandler<WelbeRia.PowerSyncPro.MigrationAgent.AgentService.State> StateChanged;
    }
    public interface ISubmitter
    {
        System.Threading.Tasks.Task<bool> CheckAsync();
        /// <summary>
        /// The target may be null, and message is null when the caller omits it.
        /// </summary>
        void Submit(Runbook runbook, System.Nullable<DomainJoinTarget> target, RunbookStatus status, string message = default);
    }
    public interface IDescriber
    {
        string Describe(ILoggingContext context);
    }
    public struct NativeHandle
    {
        /// <summary>
        /// As a struct field, Value holds IntPtr.Zero in a default NativeHandle until it is
        /// assigned.
        /// </summary>
        public System.IntPtr Value;
    }
    internal interface IHandler
    {
        void Handle(MigrationMode mode, IDocumentRepository repository, ILoggingContext context);
    }
}
#pragma warning restore
