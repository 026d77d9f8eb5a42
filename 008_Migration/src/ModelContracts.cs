// Interfaces the agent's classes implement and call, written from their implementations and callers
// (compiled into the service and the user-session side).
namespace Migration
{
    public interface IAccountStore
    {
        Guid? TenantId { get; }
        bool IsReadOnly { get; }
        bool IsEnabled { get; }
        Runbook? FindAccount(Guid runbookId);
        void SetAutoRefresh(bool refreshFromServer);
        DateTimeOffset? GetExpiryTime();
        bool HasExpired();
        Task<TimeSpan> GetTimeoutAsync(TimeSpan maxWaitTimeForUsers, CancellationToken stoppingToken);
        void Reset();
    }

    public interface IScheduledJob
    {
        DateTime? GetNextRun();
        void SetPayload(LogEntry entry);
        Task<bool> RunJobAsync();
    }

    public interface IValueConverter
    {
        ILoggingContext CreateAgent(Runbook runbook, DomainJoinTarget? target, string? taskIdentifier);
        ILoggingContext CreateAgent(Guid? tenantId, DomainJoinTarget? target, string? taskIdentifier);
    }

    public interface IProcessManager
    {
        bool IsRunning();
        void LogMessage(string userSid, ILoggingContext logger);
        List<(System.Diagnostics.Process process, int sessionId)> FindProcesses(string args, Action<Exception> handleError);
        System.Diagnostics.Process StartProcess(string args, int sessionId, Action<Exception> handleError);
        System.Diagnostics.Process StopProcess(string args, int sessionId, Action<Exception> handleError);
        Task<string> ReadOutputAsync(int sessionId, Action<Exception> handleError, CancellationToken cancellationToken);
        Task<string> ReadErrorAsync(int sessionId, Action<Exception> handleError, CancellationToken cancellationToken);
        Task<List<string>> ListFilesAsync(string args, int sessionId, Action<Exception> handleError, CancellationToken cancellationToken);
        UserSession GetChannel(string userSid);
        string GetProcessName(int sessionId);
        List<int> GetProcessIds();
    }

    public interface IIdentityResolver
    {
        Runbook ResolveIdentity(IRunbookContext context);
        bool IsAuthorized(Runbook runbook, IRunbookContext context);
    }

    public interface IPackageService
    {
        void SetRetryCount(Runbook runbook, int userSessionId);
        void ResetAccount(Runbook runbook);
        void ReportProgress(UserSession userSession);
        Task<bool> WaitForUnlockAsync(TimeSpan maxWaitTimeForUsers, Runbook runbook, CancellationToken stoppingToken);
        Task ReleaseAsync(Runbook runbook, CancellationToken stoppingToken);
    }

    public interface IFileSigner
    {
        bool VerifySignature(string fallbackUsername, byte[] fallbackPassword, ILoggingContext loggerService);
        void RemoveSignature(string fallbackUsername, ILoggingContext loggerService);
    }

    public interface IRefreshable
    {
        void Refresh();
    }

    public interface IAccessValidator
    {
        Task<bool> ValidateAccessAsync(Runbook runbook, IRunbookPhase runbookPhase, CancellationToken stoppingToken);
    }

    public interface IBulkTokenDecryptor
    {
        byte[] Unprotect(byte[] data);
    }
}

namespace Migration
{
    public interface IPackageCatalog
    {
        Dictionary<string, string> GetPackageMetadata(Runbook runbook, List<string> usernames, bool isOnPremise, ILoggingContext log);
        Dictionary<string, AccountTranslation> GetPackageDetails(Guid runbookId, List<string> incompleteSamAccountNames);
    }

    public interface IDocumentRepository
    {
        void Store(Runbook runbook, ILoggingContext log);
        AccountTranslation Lookup(Guid runbookId, string username);
        string Resolve(string sid);
        bool Remove(Runbook runbook, ILoggingContext log);
        bool Contains(Runbook runbook, ILoggingContext log);
    }

    // The token source the tray's requests cancel to wake the agent's loop (ActionTriggerSession).
    public interface ShutdownTokens
    {
        CancellationTokenSource ActionTriggerTokenSource { get; set; }
        CancellationTokenSource LinkTokenSource(CancellationToken token);
    }

    // A path rule of the areas to ignore (PathPatternList).
    public class PathPattern(string pattern, System.Text.RegularExpressions.RegexOptions options) : System.Text.RegularExpressions.Regex(pattern, options);

    public static class ActiveSetupConstants
    {
        public enum LogLevel
        {
            Information,
            Warning,
            Error
        }
    }
}
