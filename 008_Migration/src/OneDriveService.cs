using Microsoft.Win32;

namespace Migration;

/// <summary>
/// OneDrive steps of the applications phase: makes the synced files of each profile online-only (their
/// content stays in the cloud and is not lost with the old account), removes the OneDrive accounts of the
/// source tenants from the migrated profiles (their folder is renamed to the runbook's new folder name, so
/// that the target tenant's OneDrive starts in a fresh folder), and sets the OneDrive silent sign-in policy.
/// </summary>
internal class OneDriveService(IAgentSettings agentSettings, IAccountProvider accountProvider, IPackageInstaller processRunner) : IPackageRegistry
{
    private const string AccountsKey = @"Software\Microsoft\OneDrive\Accounts";
    private const string PolicyKey = @"SOFTWARE\Policies\Microsoft\OneDrive";

    public void Initialize(ILoggingContext logger)
    {
        foreach (var profile in agentSettings.GetAllProfiles(logger))
        {
            profile.WithLoadedHive(logger, userSid =>
            {
                foreach (var (_, folder) in GetBusinessAccounts(userSid))
                {
                    if (!Directory.Exists(folder))
                    {
                        continue;
                    }
                    logger.ReportInfo("Making the files of {0} online-only", folder);
                    var result = processRunner.InstallPackageAsync("attrib.exe", $"+U -P \"{Path.Combine(folder, "*")}\" /S /D", CancellationToken.None).GetAwaiter().GetResult();
                    if (result.ExitCode != 0)
                    {
                        logger.LogWarning("Could not make the files of {0} online-only: {1}", folder, result.StandardError);
                    }
                }
            });
        }
    }

    public async Task RegisterPackageAsync(Runbook runbook, string sourceTenantIds, string newFolderName, ILoggingContext logger, CancellationToken stoppingToken)
    {
        var tenants = (sourceTenantIds ?? string.Empty).Split([',', ';', ' ', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (SessionProcessLauncher.KillProcessesByName("OneDrive", null))
        {
            logger.ReportInfo("Stopping OneDrive from running");
            await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
        }

        foreach (var profile in accountProvider.BuildTranslations(runbook, logger))
        {
            profile.UserProfile.WithLoadedHive(logger, userSid =>
            {
                foreach (var (account, folder) in GetBusinessAccounts(userSid))
                {
                    using (var accountKey = Registry.Users.OpenSubKey($@"{userSid}\{AccountsKey}\{account}"))
                    {
                        var tenantId = accountKey?.GetValue("ConfiguredTenantId") as string;
                        if (tenantId == null || !tenants.Contains(tenantId, StringComparer.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                    }

                    logger.ReportInfo("Removing the OneDrive account {0} of a source tenant", account);
                    Registry.Users.DeleteSubKeyTree($@"{userSid}\{AccountsKey}\{account}", false);
                    if (!string.IsNullOrWhiteSpace(newFolderName) && Directory.Exists(folder))
                    {
                        var target = Path.Combine(Path.GetDirectoryName(folder)!, newFolderName);
                        try
                        {
                            Directory.Move(folder, target);
                            logger.ReportInfo("Renamed {0} to {1}", folder, target);
                        }
                        catch (Exception ex)
                        {
                            logger.LogError(ex, "Could not rename {0} to {1}", folder, target);
                        }
                    }
                }
            });
        }
    }

    public void StorePackageFile(ProxyAutoDetectMode silentAccountConfig, ILoggingContext logger)
    {
        if (silentAccountConfig == ProxyAutoDetectMode.LeaveAlone)
        {
            return;
        }
        try
        {
            using var policy = Registry.LocalMachine.CreateSubKey(PolicyKey, true);
            policy.SetValue("SilentAccountConfig", silentAccountConfig == ProxyAutoDetectMode.Set ? 1 : 0, RegistryValueKind.DWord);
            logger.ReportInfo(silentAccountConfig == ProxyAutoDetectMode.Set ? "Enabled OneDrive silent account configuration" : "Disabled OneDrive silent account configuration");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Could not set the OneDrive silent account configuration");
        }
    }

    private static List<(string Account, string Folder)> GetBusinessAccounts(string userSid)
    {
        using var accounts = Registry.Users.OpenSubKey($@"{userSid}\{AccountsKey}");
        var result = new List<(string, string)>();
        foreach (var name in accounts?.GetSubKeyNames().Where(n => n.StartsWith("Business", StringComparison.OrdinalIgnoreCase)) ?? [])
        {
            using var account = accounts!.OpenSubKey(name);
            if (account?.GetValue("UserFolder") is string folder)
            {
                result.Add((name, folder));
            }
        }
        return result;
    }
}
