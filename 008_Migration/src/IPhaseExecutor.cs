/*
 * Public contract that asynchronously starts a runbook phase selected by a DomainJoinTarget value
 * and honours cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Migration;

public interface IPhaseExecutor
{
    Task StartPhaseAsync(Runbook runbook, DomainJoinTarget phaseType, ILoggingContext logging, CancellationToken cancellationToken);
}
