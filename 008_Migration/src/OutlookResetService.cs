/*
 * Resets Outlook state for each user profile the account provider returns, working on each user's
 * registry hive under HKEY_USERS after RegistryHive loads it. OpenSessionAsync first ends running
 * Outlook processes. Then, for each profile, it forces a fresh default Outlook profile, removes
 * the stored Accounts value and deletes the New Outlook local data folders. A failed folder delete
 * marks the runbook as needing a restart and saves it. AttachFile separately sets or clears the
 * AutoDiscover ZeroConfigExchange value for each user according to the mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Migration
{
    internal class OutlookResetService : IPackageSession
    {
        internal static string ResetStatus;
        internal static string ResetLabel;
        /// <summary>
        /// Supplies the path segment placed after Office in every Office registry path built here.
        /// </summary>
        readonly IDescriber describer;
        /// <summary>
        /// Yields the user profiles whose hives are loaded and edited, for both AttachFile and
        /// OpenSessionAsync.
        /// </summary>
        readonly IAccountProvider accountProvider;
        readonly IAgentSettings agentSettings;

        public OutlookResetService(IAccountProvider accountProvider,
            IDescriber describer, IAgentSettings agentSettings)
        {
            this.accountProvider = accountProvider;
            this.describer = describer;
            this.agentSettings = agentSettings;
        }

        public void AttachFile(Runbook runbook, ProxyAutoDetectMode mode,
            ILoggingContext logger)
        {
            // LeaveAlone means no hive is loaded and nothing is written or logged.
            if (mode == ProxyAutoDetectMode.LeaveAlone)
            {
                return;
            }

            // Read once and reused for every profile in the loop below.
            string profileName = describer.Describe(logger);
            foreach (SidTranslationService.UserProfileToTranslate profile in accountProvider.BuildTranslations(runbook, logger))
            {
                RegistryHive.WithLoadedHive(profile, logger, userSid =>
                {
                    try
                    {
                        // CreateSubKey opens the key if it already exists, so the same path serves
                        // both the set and clear branches.
                        using (RegistryKey key = Registry.Users.CreateSubKey(
                                                  userSid + "\\Software\\Microsoft\\Office\\" + profileName + "\\Outlook\\AutoDiscover", true))
                        {
                            // Any mode other than Clear or LeaveAlone falls into the else branch
                            // and writes 1.
                            if (mode == ProxyAutoDetectMode.Clear)
                            {
                                // Passing false means a missing value is not an error, so clearing
                                // is repeatable.
                                key.DeleteValue("ZeroConfigExchange", false);
                                logger.ReportInfo("Cleared Outlook ZeroConfigExchange");
                            }
                            else
                            {
                                key.SetValue("ZeroConfigExchange", 1);
                                logger.ReportInfo("Set Outlook ZeroConfigExchange");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.ReportError(e, "Could not update Set Outlook ZeroConfigExchange");
                    }
                });
            }
        }

        public async Task OpenSessionAsync(Runbook runbook, ILoggingContext logger, CancellationToken stoppingToken)
        {
            // Stopping happens before any hive is touched, once for the whole session rather than
            // per profile.
            await StopOutlookAsync(logger, stoppingToken);
            string? profileName = describer.Describe(logger);
            IEnumerable<SidTranslationService.UserProfileToTranslate> profiles = accountProvider.BuildTranslations(runbook, logger);
            foreach (var profile in profiles)
            {
                await RegistryHive.WithLoadedHiveAsync(profile, logger, async (userSid, _) =>
                {
                    // The three steps run in this order inside the loaded hive. Each one handles
                    // its own failures without throwing, so a later step still runs when an
                    // earlier one fails.
                    CreateNewProfileIfRequired(userSid, profileName, logger);
                    ClearUserOutlookSetting(userSid, logger);
                    await ResetNewOutlookAsync(runbook, userSid, logger, stoppingToken);
                }, false);
            }
        }

        async Task StopOutlookAsync(ILoggingContext logger, CancellationToken stoppingToken)
        {
            // stop Outlook apps so the registery changes don't get overwritten when the app exits

            bool stopped = SessionProcessLauncher.KillProcessesByName("Outlook", null) |
                            SessionProcessLauncher.KillProcessesByName("Olk", null);
            if (stopped)
            {
                logger.ReportInfo("Stopping Outlook from running");
                // The five second pause only happens when something was killed. Cancelling the
                // token ends the wait with an exception that propagates out of OpenSessionAsync.
                await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
            }
        }

        private void CreateNewProfileIfRequired(string userSid, string profileName,
            ILoggingContext logger)
        {
            try
            {
                // When the Office key under this segment is absent, the user is left untouched and
                // no profile is created.
                if (!RegistryAclHelper.SubKeyExists(Registry.Users, userSid + "\\Software\\Microsoft\\Office\\" + profileName))
                {
                    return;
                }
                string newProfileName = "Office365";
                // An existing Office365 profile is kept. The new one gets a timestamp suffix, e.g.
                // "Office365-" followed by the yyyyMMdd-hhmm format, so creation never reuses an
                // existing profile.
                if (RegistryAclHelper.SubKeyExists(Registry.Users, $"{userSid}\\Software\\Microsoft\\Office\\{profileName}\\Outlook\\Profiles\\{newProfileName}"))
                {
                    newProfileName = newProfileName + "-" + DateTime.Now.ToString("yyyyMMdd-hhmm");
                }
                logger.ReportInfo("Forcing a new profile {0}", newProfileName);

                CreateProfile(userSid, profileName, newProfileName);
                // Runs only after the profile is created and made default.
                SetExchangeOptions(userSid);
            }
            catch (Exception e)
            {
                logger.ReportError(e, "Unexpected exception when migrating");
            }
        }

        /// <summary>
        /// Returns early with an error log when the LocalAppData path cannot be resolved for this
        /// SID. In that case no folder is checked.
        /// </summary>
        private async Task ResetNewOutlookAsync(Runbook runbook, string userSid, ILoggingContext logger, CancellationToken stoppingToken)
        {
            string? localAppData = await agentSettings.GetLocalAppDataPath(userSid, stoppingToken, logger);
            if (localAppData == null)
            {
                logger.ReportError("Could not load LocalAppData folder");
                return;
            }

            string packageFolder = Path.Combine(localAppData, "Packages\\Microsoft.OutlookForWindows_8wekyb3d8bbwe");
            if (Directory.Exists(packageFolder))
            {
                logger.ReportInfo("Resetting New Outlook at: {0}", packageFolder);
                // A delete failure does not stop processing. The restart flag is set and saved so
                // the runbook records that cleanup must finish after a restart.
                if (!FileSystemHelpers.TryDeleteDirectory(packageFolder))
                {
                    runbook.IsRestartRequired = true;
                    runbook.NotifySaved();
                }
            }
            // Checked independently of the package folder, so either folder can be reset on its
            // own.
            string olkFolder = Path.Combine(localAppData, "Microsoft\\Olk");
            if (Directory.Exists(olkFolder))
            {
                logger.ReportInfo("Resetting New Outlook at: {0}", olkFolder);
                if (!FileSystemHelpers.TryDeleteDirectory(olkFolder))
                {
                    runbook.IsRestartRequired = true;
                    runbook.NotifySaved();
                }
            }
        }

        /// <summary>
        /// Creates the empty profile key first, then points DefaultProfile at it in the parent
        /// Outlook key.
        /// </summary>
        private static void CreateProfile(string userSid, string profileName, string outlookProfile)
        {
            using (RegistryKey registryKey = Registry.Users.CreateSubKey(
                $"{userSid}\\Software\\Microsoft\\Office\\{profileName}\\Outlook\\Profiles\\{outlookProfile}", true))
            {
                registryKey.Close();
            }
            using (RegistryKey registryKey = Registry.Users.CreateSubKey(
                userSid + "\\Software\\Microsoft\\Office\\" + profileName + "\\Outlook", true))
            {
                if (registryKey is null)
                {
                    return;
                }
                registryKey.SetValue("DefaultProfile", outlookProfile);
                registryKey.Close();
            }
        }

        /// <summary>
        /// Writes PickLogonProfile as a DWORD 0 under the Exchange client options, creating the key
        /// when needed.
        /// </summary>
        private static void SetExchangeOptions(string userSid)
        {
            #region set exchange options
            using (RegistryKey? key = Registry.Users.CreateSubKey(
                       userSid + "\\SOFTWARE\\Microsoft\\Exchange\\Client\\Options", true))
            {
                if (key is null)
                {
                    return;
                }

                key.SetValue("PickLogonProfile", 0, RegistryValueKind.DWord);
                key.Close();
            }
            #endregion
        }

        /// <summary>
        /// Opens with write access but without creating the key, so users who lack the Settings key
        /// are skipped silently.
        /// </summary>
        void ClearUserOutlookSetting(string userSid, ILoggingContext logger)
        {
            try
            {
                using (RegistryKey? key = Registry.Users.OpenSubKey(
                                       userSid + "\\SOFTWARE\\Microsoft\\Office\\Outlook\\Settings", true))
                {
                    if (key is not null)
                    {
                        // Checking the name list first keeps DeleteValue from failing on a missing
                        // value and limits logging to real removals.
                        if (key.GetValueNames().Contains("Accounts"))
                        {
                            logger.ReportInfo("Removing Outlook Settings Accounts");
                            key.DeleteValue("Accounts");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.ReportError(e, "Unexpected exception when clearing Outlook accounts");
            }
        }

    }
}
