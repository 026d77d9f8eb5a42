/*
 * Runs NullStep phases as a no-op: the phase does nothing and reports success through the shared
 * PhaseRunner base.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
    internal class NullPhaseStep : PhaseRunner<NullStep>
    {
        public NullPhaseStep(IValueConverter converter, ISubmitter submitter)
            : base(converter, submitter)
        {
        }

        protected override Task<bool> RunPhaseAsync(Runbook runbook, NullStep runbookPhase, CancellationToken cancellationToken)
        {
            // Returns an already-completed task, so nothing is awaited.
            return Task.FromResult(true);
        }
    }
}
