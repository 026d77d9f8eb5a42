/*
 * Holds the application reconfiguration settings for a migration phase and refreshes them from a
 * runbook context. ApplyPermissionChanges works through each option in turn, copying the context
 * value into the phase and folding any change into one dirty flag, which it returns. The
 * per-application switches go through deferred values, and the OneDrive and AIP detail strings are
 * refreshed only while their matching switch is not completed.
 */
namespace Migration
{
    internal class TenantReconfigurationPhase : MigrationPhase
    {
        public override DomainJoinTarget PhaseType => DomainJoinTarget.Apps;

        /// <summary>
        /// The phase is complete exactly when ReconfigureApplications is true, so it reads false
        /// until the context turns that option on.
        /// </summary>
        public override bool IsComplete => ReconfigureApplications;
        /// <summary>
        /// Option. this would be set if you want to re configure the applications 
        /// </summary>
        public bool ReconfigureApplications { get; set; } = false;

        public DeferredValue<bool> ReconfigureOutlook { get; set; } = new DeferredValue<bool>();
        public DeferredValue<bool> ReconfigureEdge { get; set; } = new DeferredValue<bool>();
        public DeferredValue<bool> ReconfigureMicrosoft365 { get; set; } = new DeferredValue<bool>();
        public DeferredValue<bool> MakeOneDriveFilesCloudOnly { get; set; } = new DeferredValue<bool>();
        public DeferredValue<bool> ReconfigureOneDrive { get; set; } = new DeferredValue<bool>();
        public string SourceOneDriveTenantIds { get; set; }
        public string? NewOneDriveFolderName { get; set; } 
        public DeferredValue<bool> ReconfigureAzureInformationProtection { get; set; } = new();
        public string SourceAipHosts { get; set; }
        public string TargetAipHost { get; set; }
        public ProxyAutoDetectMode SetOutlookZeroConfigExchange { get; set; }
        public ProxyAutoDetectMode SetOneDriveSilentAccountConfig { get; set; }


        protected override bool ApplyPermissionChanges(IRunbookContext context, ILoggingContext logger)
        {
            bool isDirty = false;


            isDirty |= ReconfigureApplications != context.ReconfigureApplications;
            ReconfigureApplications = context.ReconfigureApplications;

            // Because |= does not short-circuit, every TrySetValue call runs even after isDirty is
            // already true, so no option is skipped.
            isDirty |= ReconfigureOutlook.TrySetValue(context.ReconfigureOutlook);
            isDirty |= ReconfigureEdge.TrySetValue(context.ReconfigureEdge);
            isDirty |= ReconfigureMicrosoft365.TrySetValue(context.ReconfigureMicrosoft365);
            isDirty |= MakeOneDriveFilesCloudOnly.TrySetValue(context.MakeOneDriveFilesCloudOnly);
            isDirty |= ReconfigureOneDrive.TrySetValue(context.ReconfigureOneDrive);
            // Once ReconfigureOneDrive is completed, the tenant ids and folder name are frozen,
            // and later context values no longer count as changes.
            if (!ReconfigureOneDrive.IsCompleted)
            {
                isDirty |= SourceOneDriveTenantIds != context.SourceOneDriveTenantIds;
                SourceOneDriveTenantIds = context.SourceOneDriveTenantIds;
                isDirty |= NewOneDriveFolderName != context.NewOneDriveFolderName;
                NewOneDriveFolderName = context.NewOneDriveFolderName;
            }
            isDirty |= ReconfigureAzureInformationProtection.TrySetValue(context.ReconfigureAzureInformationProtection);
            // This is the same gate as for OneDrive: the AIP host strings follow the context only
            // while the deferred AIP switch is not completed.
            if (!ReconfigureAzureInformationProtection.IsCompleted)
            {
                isDirty |= SourceAipHosts != context.SourceAipHosts;
                SourceAipHosts = context.SourceAipHosts;
                isDirty |= TargetAipHost != context.TargetAipHost;
                TargetAipHost = context.TargetAipHost;
            }

            // The two proxy modes have no gate and always take the context's value. A stored mode
            // that differs from the context marks the phase dirty before it is overwritten.
            isDirty |= SetOutlookZeroConfigExchange != context.SetOutlookZeroConfigExchange;
            SetOutlookZeroConfigExchange = context.SetOutlookZeroConfigExchange;
            isDirty |= SetOneDriveSilentAccountConfig != context.SetOneDriveSilentAccountConfig;
            SetOneDriveSilentAccountConfig = context.SetOneDriveSilentAccountConfig;


            return isDirty;
        }
    }
}
