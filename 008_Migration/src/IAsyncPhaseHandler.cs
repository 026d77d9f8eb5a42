/*
 * Contract for a phase that runs asynchronously under cancellation and separately reports its
 * outcome against a runbook.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Migration;

internal interface IAsyncPhaseHandler
{
    Task ExecuteAsync(ILoggingContext logging, CancellationToken cancellationToken);

    void ReportOutcome(Runbook runbook, ProxyAutoDetectMode mode, ILoggingContext logging);
}
