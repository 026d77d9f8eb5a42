/*
 * Base for runbook migration phases. CanRun returns false once PhaseStatus is Complete. Otherwise
 * it returns the subclass's ApplyPermissionChanges result, which stores the context's settings and
 * reports whether any changed. IsReady defers to CheckEligibility, which returns true unless
 * overridden.
 */
namespace Migration
{
    public abstract partial class MigrationPhase : IRunbookPhase
    {
        public abstract DomainJoinTarget PhaseType { get; }

        public abstract bool IsComplete { get; }

        protected abstract bool ApplyPermissionChanges(IRunbookContext context, ILoggingContext logger);

        public RunbookStatus PhaseStatus { get; set; }

        public bool IsReady(ILoggingContext logger)
        {
            return CheckEligibility(logger);
        }

        public bool CanRun(IRunbookContext context, ILoggingContext logger)
        {
            if (PhaseStatus == RunbookStatus.Complete)
            {
                return false;
            }
            return ApplyPermissionChanges(context, logger);
        }

        protected virtual bool CheckEligibility(ILoggingContext logger)
        {
            return true;
        }
    }
}
