/*
 * Contract for applying a mode approval to a repository and recording when a runbook begins and
 * completes.
 */
namespace Migration;

internal interface IStateWriter
{
    void ApplyApproval(MigrationMode mode, IDocumentRepository repository, ILoggingContext logging);

    void Begin(Runbook runbook, ILoggingContext logging);

    void Complete(Runbook runbook, ILoggingContext logging);
}
