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
        if (!runbookPhase.ReconfigureApplications)
            return true; // Not applicable

        // 1. Make OneDrive Files Cloud Only
        ExecuteIf(runbook, runbookPhase.MakeOneDriveFilesCloudOnly, () =>
        {
            oneDriveService.Initialize(Logger.ForStep("Make OneDrive Files Cloud Only"));
        });

        // 2. Migrate Outlook
        await ExecuteIfEnabledAsync(runbook, runbookPhase.ReconfigureOutlook, async () =>
        {
            await outlookService.OpenSessionAsync(runbook, Logger.ForStep("Migrate Outlook"), stoppingToken);
            outlookService.AttachFile(runbook, runbookPhase.SetOutlookZeroConfigExchange, Logger);
        });

        // 3. Clear AAD broker credentials, then migrate Office and Teams
        await ExecuteIfEnabledAsync(runbook, runbookPhase.ReconfigureMicrosoft365, async () =>
        {
            brokerCredentialService.OnEvent(Logger.ForStep("Clear AAD Broker Credentials"));
            await officeService.RunTask(runbook, Logger.ForStep("Migrate Office"), stoppingToken);
            await officeService.QueueTask(runbook, Logger.ForStep("Migrate Teams"), stoppingToken);
        });

        // 4. Reset Edge primary profile
        await ExecuteIfEnabledAsync(runbook, runbookPhase.ReconfigureEdge, async () =>
        {
            await edgeService.ExecuteAsync(Logger.ForStep("Reset Edge Primary Profile"), stoppingToken);
        });

        // 5. Reset OneDrive
        await ExecuteIfEnabledAsync(runbook, runbookPhase.ReconfigureOneDrive, async () =>
        {
            await oneDriveService.RegisterPackageAsync(runbook, runbookPhase.SourceOneDriveTenantIds, runbookPhase.NewOneDriveFolderName, Logger.ForStep("Reset OneDrive"), stoppingToken);
            oneDriveService.StorePackageFile(runbookPhase.SetOneDriveSilentAccountConfig, Logger);
        });

        // 6. Migrate AIP
        await ExecuteIfEnabledAsync(runbook, runbookPhase.ReconfigureAzureInformationProtection, async () =>
        {
            if (runbookPhase.SourceAipHosts == null)
            {
                Logger.LogInformation("No Source AIP hosts provided");
                return;
            }

            var sourceHosts = runbookPhase.SourceAipHosts.Split("\n", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            await aipService.EnqueuePackagesAsync(sourceHosts, runbookPhase.TargetAipHost, runbook, Logger.ForStep("Migrate AIP"), stoppingToken);
        });

        return true;
    }
}
