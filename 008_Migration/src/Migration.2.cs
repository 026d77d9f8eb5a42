/*
 * Declares contracts, with no implementations, for running migration runbooks: retrying
 * operations, checking access per phase, fetching and handling pages, writing audit records,
 * looking up headers, logging, and updating service permissions. Many methods take a Runbook, an
 * ILoggingContext, or both, so callers pass these along together.
 */
namespace Migration
{
    public interface IRetryableOperation
    {
        bool IsRetryable { get; }
        void Retry();
    }
    /// <summary>
    /// Generic over the phase type, so each handler validates access for one IRunbookPhase kind,
    /// with the result reported as a bool.
    /// </summary>
    public interface IRequestHandler<TPhase>
        where TPhase : IRunbookPhase
    {
        System.Threading.Tasks.Task<bool> ValidateAccessAsync(Runbook runbook, TPhase phase, System.Threading.CancellationToken cancellationToken);
    }
    public interface IPageFetcher
    {
        /// <summary>
        /// The cancellation token defaults to none, so callers may leave it out.
        /// </summary>
        System.Threading.Tasks.Task<bool> FetchPageAsync(string address, ILoggingContext context, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
    }
    public interface IAuditWriter
    {
        void WriteAudit(string source, string action, string target, string details, ILoggingContext context);
    }
    internal interface IHeaderProvider
    {
        /// <summary>
        /// Returns string values for the requested keys, looked up against the given runbook.
        /// </summary>
        System.Collections.Generic.Dictionary<string, string> GetHeaders(Runbook runbook, System.Collections.Generic.List<string> keys);
    }
    internal interface IPageHandler
    {
        System.Threading.Tasks.Task<bool> HandlePageAsync(Runbook runbook, ILoggingContext context, System.Threading.CancellationToken cancellationToken);
    }
    public interface ILoggingContext
    {
        Microsoft.Extensions.Logging.ILogger Logger { get; }
        IScheduledJob Session { get; }
        void LogError(System.Exception exception, string message, params object[] args);
        void LogError(string message, params object[] args);
        void ReportInfo(string message, params object[] args);
        void LogWarning(string message, params object[] args);
        void LogWarning(System.Exception exception, string message, params object[] args);
        void SetScope(string scope);
        /// <summary>
        /// These three return an ILoggingContext rather than void, so calls can be chained to label
        /// logging with a name, a kind or a tenant.
        /// </summary>
        ILoggingContext WithName(string name);
        /// <summary>
        /// The kind is nullable, so a name can be given without a DomainJoinTarget.
        /// </summary>
        ILoggingContext WithNameAndKind(string name, System.Nullable<DomainJoinTarget> kind);
        ILoggingContext WithTenant(Runbook runbook);
    }
    internal interface IContextInitializer
    {
        void Initialize(ILoggingContext context);
    }
    internal interface IResponseWriter
    {
        void UpdateServicePermissions(bool enabled, IDocumentRepository repository, Runbook runbook, ILoggingContext context);
        void CompleteUpdates(Runbook runbook, ILoggingContext context);
    }
    internal interface IRequestProcessor
    {
        void ApplyPermissionUpdate(bool isRollback, bool enabled, Runbook runbook, MigrationMode mode, IDocumentRepository repository, ILoggingContext context);
    }
}
