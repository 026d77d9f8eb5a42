/*
 * Resets per-user Office, OneNote and Teams sign-in state so the user must sign in again.
 * QueueTask stops Teams and Outlook processes, then for each profile clears Teams caches and Teams
 * logon registry values. RunTask reads the Office version once, then for each profile removes
 * Office identity and OneNote registry data and deletes license, token and authentication cache
 * folders under LocalAppData. Each profile comes from the account provider, and its registry hive
 * is loaded through RegistryHive.WithLoadedHiveAsync, whose callback receives the user SID used in
 * every HKEY_USERS path. Folders are resolved per SID through the agent settings. Any delete that
 * fails marks the runbook as needing a restart and saves it.
 */
using Microsoft.Win32;

namespace Migration
{
    internal class OfficeResetService(
        IDescriber describer,
        IAccountProvider accountProvider,
        IAgentSettings agentSettings
        ) : ITaskRunner
    {
        /// <summary>
        /// The describer supplies the Office version segment of registry and folder paths, the
        /// account provider the profiles to process, and the agent settings each SID's AppData and
        /// LocalAppData folders.
        /// </summary>
        private readonly IDescriber _describer = describer;
        private readonly IAccountProvider _accountProvider = accountProvider;
        private readonly IAgentSettings _agentSettings = agentSettings;

        public async Task QueueTask(Runbook runbook, ILoggingContext logger, CancellationToken stoppingToken)
        {
            // Processes are stopped once, before any profile is visited, and each profile is then
            // cleared in turn.
            await StopTeamsProcesses(logger, stoppingToken);

            foreach (var profile in _accountProvider.BuildTranslations(runbook, logger))
            {
                // The hive stays loaded for the duration of the callback, so the HKEY_USERS paths
                // built from userSid resolve only inside ClearTeamsCacheUser. The trailing false
                // is passed through unchanged.
                await RegistryHive.WithLoadedHiveAsync(profile, logger, (userSid, _) => ClearTeamsCacheUser(runbook, userSid, logger, stoppingToken), false);
            }
        }

        public async Task RunTask(Runbook runbook, ILoggingContext logger, CancellationToken stoppingToken)
        {
            // The version string is computed once and reused for every profile. If it is V, the
            // paths become SID\Software\Microsoft\Office\V\... and
            // LocalAppData\Microsoft\Office\V\Licensing.
            var officeVersion = _describer.Describe(logger);

            foreach (var profile in _accountProvider.BuildTranslations(runbook, logger))
            {
                await RegistryHive.WithLoadedHiveAsync(profile, logger, (userSid, _) => OfficeLicenseResetUser(runbook, userSid, officeVersion, logger, stoppingToken), false);
            }
        }

        private async Task OfficeLicenseResetUser(Runbook runbook, string userSid, string officeVersion, ILoggingContext logger, CancellationToken stoppingToken)
        {
            logger.ReportInfo("Clearing the Office license and accounts");

            // Passing false as the second argument means a missing Identity subtree is ignored
            // instead of throwing.
            Registry.Users.DeleteSubKeyTree(userSid + @"\Software\Microsoft\Office\" + officeVersion + @"\Common\Identity", false);

            using (var identityCommonKey = Registry.Users.OpenSubKey($"{userSid}\\Software\\Microsoft\\Office\\{officeVersion}\\Common\\Identity", true))
            {
                // The null-conditional calls cover a missing key, and false suppresses the error
                // when the value is absent.
                identityCommonKey?.DeleteValue("ConnectedAccountWamAad", false);
                identityCommonKey?.DeleteValue("ConnectedWAMIdentity", false);

                // Both calls run whether or not the Identity key opened, so file and OneNote
                // cleanup does not depend on that key.
                await ResetOneNoteUser(runbook, userSid, officeVersion, logger, stoppingToken);

                var foundLocalAccount = await ClearConnectedAccountCacheUser(runbook, userSid, officeVersion, logger, stoppingToken);
            }
        }

        private async Task ResetOneNoteUser(Runbook runbook, string userSid, string officeVersion, ILoggingContext logger, CancellationToken stoppingToken)
        {
            // The non-short-circuit | makes all three kill calls run. If only ONENOTEM was
            // running, the first two give false, the third gives true, and the wait still happens.
            var processList = SessionProcessLauncher.KillProcessesByName("OneNote", null)
                | SessionProcessLauncher.KillProcessesByName("onenoteim", null)
                | SessionProcessLauncher.KillProcessesByName("ONENOTEM", null);

            if (processList)
            {
                logger.ReportInfo("Stopping OneNote from running");
                // The pause gives killed processes time to exit before their registry and files
                // are removed. A cancelled token ends the wait with an OperationCanceledException.
                await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
            }

            // Both subtree deletes tolerate missing keys, so a user who never opened OneNote
            // passes through without error.
            Registry.Users.DeleteSubKeyTree(userSid + @"\Software\Microsoft\Office\" + officeVersion + @"\OneNote\OpenNotebooks", false);

            Registry.Users.DeleteSubKeyTree(userSid + @"\Software\Microsoft\Office\" + officeVersion + @"\OneNote\User MRU", false);

            // The Save key is opened inside the OneNote key's scope, but the cache cleanup runs
            // even if both keys are null.
            using (var oneNoteKey = Registry.Users.OpenSubKey($"{userSid}\\Software\\Microsoft\\Office\\{officeVersion}\\OneNote", true))
            {
                oneNoteKey?.DeleteValue("FirstBootStatus", false);

                using (var saveKey = Registry.Users.OpenSubKey($"{userSid}\\Software\\Microsoft\\Office\\{officeVersion}\\OneNote\\Options\\Save", true))
                {
                    saveKey?.DeleteValue("Last Local Notebook Path", false);

                    await ClearOneNoteNewCacheUser(runbook, userSid, logger, stoppingToken);
                }
            }
        }

        /// <summary>
        /// Targets the packaged OneNote app's folder under LocalAppData. An unresolved folder is
        /// logged and skipped without affecting the runbook.
        /// </summary>
        private async Task ClearOneNoteNewCacheUser(Runbook runbook, string userSid, ILoggingContext logger, CancellationToken stoppingToken)
        {
            var localAppData = await _agentSettings.GetLocalAppDataPath(userSid, stoppingToken, logger);
            if (localAppData == null)
            {
                logger.ReportError("Could not load LocalAppData folder");
                return;
            }

            var oneNoteNewFolder = Path.Combine(localAppData, @"Packages\Microsoft.Office.OneNote_8wekyb3d8bbwe");
            if (Directory.Exists(oneNoteNewFolder))
            {
                logger.ReportInfo("Resetting New OneNote at: {0}", oneNoteNewFolder);

                // The directory is removed as a whole. A failed removal leaves it for a later
                // restart, which is recorded on the runbook and saved immediately.
                if (!FileSystemHelpers.TryDeleteDirectory(oneNoteNewFolder))
                {
                    runbook.IsRestartRequired = true;
                    runbook.NotifySaved();
                }
            }
        }

        /// <summary>
        /// The four steps share one LocalAppData lookup. When that lookup fails it returns false
        /// with nothing deleted; once the path is known it returns true.
        /// </summary>
        private async Task<bool> ClearConnectedAccountCacheUser(Runbook runbook, string userSid, string officeVersion, ILoggingContext logger, CancellationToken stoppingToken)
        {
            var localAppData = await _agentSettings.GetLocalAppDataPath(userSid, stoppingToken, logger);
            if (localAppData == null)
            {
                logger.ReportError("Could not load LocalAppData folder");
                return false;
            }

            var result = false;

            // Compound |= evaluates every call, so a failure in the licenses step does not skip
            // OneNote, OneAuth or IdentityCache cleanup.
            result |= ResetLicenses(localAppData, officeVersion, logger);
            result |= ResetOneNote(localAppData, officeVersion, logger);
            result |= ClearOneAuthCache(localAppData, logger);
            result |= ClearIdentityCache(localAppData, logger);

            // result is true when at least one delete failed, for example a locked Licenses folder
            // makes TryDeleteDirectory return false and the negation true.
            if (result)
            {
                runbook.IsRestartRequired = true;
                runbook.NotifySaved();
            }

            return true;
        }

        /// <summary>
        /// Handles two license folders, one shared and one under the Office version. Returns true
        /// only when a delete reported failure; an exception is logged and does not count as a
        /// change.
        /// </summary>
        private static bool ResetLicenses(string? localAppData, string officeVersion, ILoggingContext logger)
        {
            var changed = false;

            var licensesFolder = Path.Combine(localAppData, @"Microsoft\Office\Licenses");
            if (Directory.Exists(licensesFolder))
            {
                try
                {
                    // A successful delete leaves changed as it was; only a false from
                    // TryDeleteDirectory sets it.
                    changed |= !FileSystemHelpers.TryDeleteDirectory(licensesFolder);
                }
                catch (Exception ex)
                {
                    logger.ReportError(ex, "Could not delete folder: " + licensesFolder);
                }
            }

            // Unlike the shared Licenses folder, this path includes the Office version, so each
            // version keeps its own tokens.
            var oldTokenFolder = Path.Combine(localAppData, $@"Microsoft\Office\{officeVersion}\Licensing");
            if (Directory.Exists(oldTokenFolder))
            {
                try
                {
                    changed |= !FileSystemHelpers.TryDeleteDirectory(oldTokenFolder);
                }
                catch (Exception ex)
                {
                    logger.ReportError(ex, "Could not delete folder: " + oldTokenFolder);
                }
            }

            return changed;
        }

        /// <summary>
        /// Clears the versioned OneNote cache folder and the packaged app's settings.dat file,
        /// using the same failure-to-true rule as ResetLicenses.
        /// </summary>
        private static bool ResetOneNote(string? localAppData, string officeVersion, ILoggingContext logger)
        {
            var changed = false;

            var cachedToken = Path.Combine(localAppData, $@"Microsoft\OneNote\{officeVersion}\cache");
            if (Directory.Exists(cachedToken))
            {
                try
                {
                    changed |= !FileSystemHelpers.TryDeleteDirectory(cachedToken);
                }
                catch (Exception ex)
                {
                    logger.ReportError(ex, "Could not delete folder: " + cachedToken);
                }
            }

            // Only the settings file is deleted here; the package folder itself is handled by
            // ClearOneNoteNewCacheUser.
            var packageToken = Path.Combine(localAppData, @"Packages\Microsoft.Office.OneNote_8wekyb3d8bbwe\Settings", "settings.dat");
            if (File.Exists(packageToken))
            {
                try
                {
                    changed |= !FileSystemHelpers.TryDeleteFile(packageToken);
                }
                catch (Exception ex)
                {
                    logger.ReportError(ex, "Could not delete file: " + packageToken);
                }
            }

            return changed;
        }

        /// <summary>
        /// Returns true only when the folder exists and TryDeleteDirectory reports failure. A
        /// missing folder, a successful delete or a caught exception all return false.
        /// </summary>
        internal static bool ClearOneAuthCache(string? localAppData, ILoggingContext logger)
        {
            var oneAuthFolder = Path.Combine(localAppData, @"Microsoft\OneAuth");
            if (Directory.Exists(oneAuthFolder))
            {
                try
                {
                    return !FileSystemHelpers.TryDeleteDirectory(oneAuthFolder);
                }
                catch (Exception ex)
                {
                    // The null-conditional logger lets callers pass no logger; the exception is
                    // then swallowed silently.
                    logger?.ReportError(ex, "Could not delete folder: " + oneAuthFolder);
                }
            }

            return false;
        }


        /// <summary>
        /// Follows the same contract as ClearOneAuthCache for the IdentityCache folder.
        /// </summary>
        internal static bool ClearIdentityCache(string? localAppData, ILoggingContext logger)
        {
            var identityCacheFolder = Path.Combine(localAppData, @"Microsoft\IdentityCache");

            if (Directory.Exists(identityCacheFolder))
            {
                try
                {
                    return !FileSystemHelpers.TryDeleteDirectory(identityCacheFolder);
                }
                catch (Exception ex)
                {
                    logger?.ReportError(ex, "Could not delete folder: " + identityCacheFolder);
                }
            }

            return false;
        }

        private async Task StopTeamsProcesses(ILoggingContext logger, CancellationToken stoppingToken)
        {
            // All four kill calls run because | does not short-circuit, so one wait covers Teams,
            // Outlook and their newer process names.
            var processList = SessionProcessLauncher.KillProcessesByName("Teams", null)
                | SessionProcessLauncher.KillProcessesByName("Outlook", null)
                | SessionProcessLauncher.KillProcessesByName("Olk", null)
                | SessionProcessLauncher.KillProcessesByName("ms-teams", null);

            if (processList)
            {
                logger.ReportInfo("Stopping Teams from running");
                await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
            }
        }

        /// <summary>
        /// The old-client folder is cleared before the new-client package, and the registry values
        /// are removed afterwards regardless of either folder step.
        /// </summary>
        private async Task ClearTeamsCacheUser(Runbook runbook, string userSid, ILoggingContext logger, CancellationToken stoppingToken)
        {
            logger.ReportInfo("Clearing Teams cache for {0}", userSid);

            _ = await ClearTeamsOldCacheUser(runbook, userSid, logger, stoppingToken);
            var result = await ClearTeamsNewCacheUser(runbook, userSid, logger, stoppingToken);

            logger.ReportInfo("Clearing the Teams Logon info");
            // Each value is removed only if present; a missing Teams key is skipped by the
            // null-conditional calls.
            using (var tOffKey = Registry.Users.OpenSubKey($"{userSid}\\Software\\Microsoft\\Office\\Teams", true))
            {
                tOffKey?.DeleteValue("HomeUserUpn", false);
                tOffKey?.DeleteValue("LoggedInOnce", false);
                tOffKey?.DeleteValue("webAccountId", false);
            }
        }

        /// <summary>
        /// Deletes files one by one rather than the package folder, so the directory tree remains
        /// and every deletable file is still removed when some are locked.
        /// </summary>
        private async Task<bool> ClearTeamsNewCacheUser(Runbook runbook, string userSid, ILoggingContext logger, CancellationToken stoppingToken)
        {
            var localAppData = await _agentSettings.GetLocalAppDataPath(userSid, stoppingToken, logger);
            if (localAppData == null)
            {
                logger.ReportError("Could not load LocalAppData folder");
                return false;
            }

            var teamsNewFolder = Path.Combine(localAppData, @"Packages\MSTeams_8wekyb3d8bbwe");
            if (Directory.Exists(teamsNewFolder))
            {
                logger.ReportInfo("Resetting New Teams at: {0}", teamsNewFolder);

                var result = false;
                // IgnoreInaccessible skips folders that cannot be read instead of throwing during
                // enumeration, and RecurseSubdirectories reaches nested files.
                foreach (var file in Directory.EnumerateFiles(teamsNewFolder, "*", new EnumerationOptions
                {
                    IgnoreInaccessible = true,
                    RecurseSubdirectories = true
                }))
                {
                    // One undeletable file is enough to mark a restart. With 100 files and 2
                    // locked, 98 are removed and result ends true.
                    result |= !FileSystemHelpers.TryDeleteFile(file);
                }

                if (result)
                {
                    runbook.IsRestartRequired = true;
                    runbook.NotifySaved();
                }
            }

            return true;
        }

        private async Task<bool> ClearTeamsOldCacheUser(Runbook runbook, string userSid, ILoggingContext logger, CancellationToken stoppingToken)
        {
            // The old client keeps its data under roaming AppData, not LocalAppData, so a separate
            // lookup is needed.
            var appData = await _agentSettings.GetAppDataPath(userSid, stoppingToken, logger);
            if (appData == null)
            {
                logger.ReportError("Could not load AppData folder");
                return false;
            }

            var teamsOldFolder = Path.Combine(appData, @"Microsoft\Teams");
            if (Directory.Exists(teamsOldFolder))
            {
                logger.ReportInfo("Clearing Teams cache at: {0}", teamsOldFolder);

                // The whole folder goes at once. A failed delete requests a restart; a successful
                // one leaves the runbook unchanged.
                var result = !FileSystemHelpers.TryDeleteDirectory(teamsOldFolder);
                if (result)
                {
                    runbook.IsRestartRequired = true;
                    runbook.NotifySaved();
                }
            }

            return true;
        }
    }
}
