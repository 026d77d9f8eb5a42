using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Logging;

namespace Serialization;

/// <summary>
/// Where the checks of one password change request report, by request id.
/// </summary>
internal interface EntryContext
{
    void LogError(string message, string requestId);

    void Log(string message, string requestId, LogEntryType type);
}

/// <summary>
/// Reports the password agent's work to the local log and to the server's job log.
/// </summary>
internal interface IAgentNotifier : EntryContext
{
    /// <summary>
    /// Opens the log stream to the server for the current session; entries before it are logged locally only.
    /// </summary>
    void AuditLogError(ILogger logger, RemoteJobLoggingProcess.RemoteJobLoggingProcessClient logClient, CancellationToken cancellationToken);

    void Error(string message, string? requestId, Exception? exception);

    void Warn(string message, string? requestId);

    void Info(string message, string? requestId);
}
