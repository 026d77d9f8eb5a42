/*
 * Severity levels for runbook log entries, from Information (0) to Error (2).
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks;

public enum RunbookLogSeverity
{
    Information,
    Warning,
    Error
}
