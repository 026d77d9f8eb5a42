/*
 * Contract for handling a message at a log level for a runbook.
 */
namespace Migration;

internal interface IPhaseHandler
{
    void Handle(Runbook runbook, ActiveSetupConstants.LogLevel level, string message, ILoggingContext logging);
}
