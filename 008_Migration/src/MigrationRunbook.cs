namespace Migration;

/// <summary>
/// Runs the tenant reconfiguration phase of a migration runbook. Each step only runs when it is
/// enabled for the phase.
/// </summary>
/// <remarks>
/// Step outline:
/// 1. Make OneDrive Files Cloud Only
/// 2. Migrate Outlook
/// 3. Clear AAD Broker Credentials, Migrate Office, Migrate Teams
/// 4. Reset Edge Primary Profile
/// 5. Reset OneDrive
/// 6. Migrate AIP (input = newline separated source AIP hosts)
/// </remarks>
internal class MigrationRunbook(
    IValueConverter valueConverter,
    ISubmitter submitter,
    IAsyncPhaseHandler edgeService,
    IPackageRegistry oneDriveService,
    IEventSink2 brokerCredentialService,
    ITaskRunner officeService,
    IPackageSession outlookService,
    IPackageQueue aipService
) : PhaseRunner<TenantReconfigurationPhase>(valueConverter, submitter)
{
    protected override async Task<bool> RunPhaseAsync(Runbook runbook, TenantReconfigurationPhase runbookPhase, CancellationToken stoppingToken)
    {
        if (!runbookPhase.Enabled)
            return true; // Not applicable

        // 1. Make OneDrive Files Cloud Only
        ExecuteIf(runbook, runbookPhase.MakeOneDriveFilesCloudOnly, () =>
        {
            oneDriveService.Initialize(CommandHolder.ForRunbook(this).ForStep("Make OneDrive Files Cloud Only"));
        });

        // 2. Migrate Outlook
        await ExecuteIfEnabledAsync(runbook, runbookPhase.MigrateOutlook, async () =>
        {
            await outlookService.OpenSessionAsync(runbook, CommandHolder.ForRunbook(this).ForStep("Migrate Outlook"), stoppingToken);
            outlookService.AttachFile(runbook, runbookPhase.OutlookPackage, CommandHolder.ForRunbook(this));
        });

        // 3. Clear AAD broker credentials, then migrate Office and Teams
        await ExecuteIfEnabledAsync(runbook, runbookPhase.MigrateOfficeAndTeams, async () =>
        {
            brokerCredentialService.OnEvent(CommandHolder.ForRunbook(this).ForStep("Clear AAD Broker Credentials"));
            await officeService.RunTask(runbook, CommandHolder.ForRunbook(this).ForStep("Migrate Office"), stoppingToken);
            await officeService.QueueTask(runbook, CommandHolder.ForRunbook(this).ForStep("Migrate Teams"), stoppingToken);
        });

        // 4. Reset Edge primary profile
        await ExecuteIfEnabledAsync(runbook, runbookPhase.ResetEdgePrimaryProfile, async () =>
        {
            await edgeService.ExecuteAsync(CommandHolder.ForRunbook(this).ForStep("Reset Edge Primary Profile"), stoppingToken);
        });

        // 5. Reset OneDrive
        await ExecuteIfEnabledAsync(runbook, runbookPhase.ResetOneDrive, async () =>
        {
            await oneDriveService.RegisterPackageAsync(runbook, runbookPhase.OneDriveSourceTenant, runbookPhase.OneDriveTargetTenant, CommandHolder.ForRunbook(this).ForStep("Reset OneDrive"), stoppingToken);
            oneDriveService.StorePackageFile(runbookPhase.OneDrivePackage, CommandHolder.ForRunbook(this));
        });

        // 6. Migrate AIP
        await ExecuteIfEnabledAsync(runbook, runbookPhase.MigrateAip, async () =>
        {
            if (runbookPhase.SourceAipHosts == null)
            {
                CommandHolder.ForRunbook(this).LogInformation("No Source AIP hosts provided");
                return;
            }

            var sourceHosts = runbookPhase.SourceAipHosts.Split("\n", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            await aipService.EnqueuePackagesAsync(sourceHosts, runbookPhase.TargetAipHost, runbook, CommandHolder.ForRunbook(this).ForStep("Migrate AIP"), stoppingToken);
        });

        return true;
    }
}
