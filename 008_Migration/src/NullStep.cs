namespace Migration {
    internal class NullStep : MigrationPhase {
        public NullStep() {
        }
        public override DomainJoinTarget PhaseType => (DomainJoinTarget)1;
        public override bool IsComplete => false;
        protected override bool ApplyPermissionChanges(IRunbookContext context,ILoggingContext logger) => false;
    }
}
