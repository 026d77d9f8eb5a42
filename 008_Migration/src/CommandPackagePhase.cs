/*
 * Holds the completion-phase settings and refreshes them from a runbook context.
 * ApplyPermissionChanges copies the uninstall and completion-run flags, the proxy auto-detect mode
 * and the completion command package, the last two only where allowed, and returns true if any
 * stored value changed.
 */
namespace Migration
{
    internal class CommandPackagePhase : MigrationPhase
    {

        public bool ShouldUninstall { get; set; }

        public bool IsInitialCompletionExecutionDone { get; set; }
        public DeferredValue<ProxyAutoDetectMode> SetProxyAutoDetect { get; set; } = new DeferredValue<ProxyAutoDetectMode>();
        public DeferredValue<byte[]> CommandPackage { get; set; } = new DeferredValue<byte[]>();
        public byte[] CommandPackageHash { get; set; }
        public string CommandPackageFileName { get; set; }

        public override DomainJoinTarget PhaseType => DomainJoinTarget.Completion;

        /// <summary>
        /// This phase reports complete unconditionally, unlike TenantReconfigurationPhase.
        /// </summary>
        public override bool IsComplete => true;

        /// <summary>
        /// Used to skip the running of the initialization, usefull if we want to just re-run the completion commandpackage.
        /// </summary>
        public bool SkipRunning { get; set; }


        protected override bool ApplyPermissionChanges(IRunbookContext context, ILoggingContext logger)
        {
            // Each flag is compared before it is overwritten. For example, stored false with
            // context true marks the phase dirty and then stores true.
            bool isDirty = ShouldUninstall != context.UninstallAgent;
            ShouldUninstall = context.UninstallAgent;

            isDirty |= IsInitialCompletionExecutionDone != context.DoNotRunCompletionPhase;
            IsInitialCompletionExecutionDone = context.DoNotRunCompletionPhase;

            // The proxy mode is replaced only while its deferred value is not completed. Once it
            // is completed, later context values are ignored.
            if (!SetProxyAutoDetect.IsCompleted)
            {
                isDirty |= SetProxyAutoDetect?.Value != context.SetProxyAutoDetect;
                SetProxyAutoDetect = new DeferredValue<ProxyAutoDetectMode>(context.SetProxyAutoDetect);
            }

            if (!CommandPackage.IsCompleted)
            {
                // The package data, its hash and its file name are replaced together, only when
                // HasPackageChanged reports a difference, so the three stay in step.
                if (HasPackageChanged(CommandPackage.Value, context.CompletionCommandPackageFileData, context.CompletionCommandPackageFileEncryptedHash, "Completion Command Package", logger))
                {
                    isDirty = true;
                    CommandPackage = new DeferredValue<byte[]>(context.CompletionCommandPackageFileData);
                    CommandPackageHash = context.CompletionCommandPackageFileDataHash;
                    CommandPackageFileName = context.CompletionCommandPackageFileName;
                }
            }
            return isDirty;
        }
    }
}
