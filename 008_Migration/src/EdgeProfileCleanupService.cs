/*
 * Stops Edge processes, waits five seconds, then visits every folder under C:\Users. For each one
 * it removes the Default entry under profile.info_cache from Edge's Local State JSON and deletes
 * the Default profile's Secure Preferences file. Separately, ReportOutcome loads each translated
 * user's registry hive and writes the Internet Settings AutoDetect DWORD as 0 or 1, depending on
 * the mode. It does nothing for LeaveAlone or undefined modes. Failures while rewriting Local
 * State or setting the registry value are logged rather than thrown, so the remaining users are
 * still processed.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Migration;

/// <summary>
/// Used to prevent Profile switching in Edge on policy install.
/// </summary>
internal class EdgeProfileCleanupService : IAsyncPhaseHandler
{
    private readonly IAccountProvider accountProvider;

    public EdgeProfileCleanupService(IAccountProvider accountProvider)
    {
        this.accountProvider = accountProvider;
    }

    public async Task ExecuteAsync(ILoggingContext logger, CancellationToken stoppingToken)
    { 
        logger.ReportInfo("Stopping Edge from running");
        //Shutdown edge
        SessionProcessLauncher.KillProcessesByName("msedge", null);
        //lets wait 5 seconds for it to get killed
        await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);

        // Every folder under C:\Users is treated as a profile; ResetLocalState skips those with no
        // Local State file.
        var directories = Directory.GetDirectories("C:\\Users");
        foreach (var directory in directories)
        {
            var profilePath = Path.Combine(directory, @"AppData\Local\Microsoft\Edge\User Data\Local State");
            await ResetLocalState(profilePath, logger);

            var securePreferncesFilePath = Path.Combine(directory, @"AppData\Local\Microsoft\Edge\User Data\Default\Secure Preferences");
            DisableProxyAutoDetect(securePreferncesFilePath);
        }
    }
    /// <summary>
    /// Only deletes the given Secure Preferences file; the registry AutoDetect value is set
    /// separately in ReportOutcome.
    /// </summary>
    void DisableProxyAutoDetect(string filePath)
    {
        FileSystemHelpers.TryDeleteFile(filePath);
    }
    public void ReportOutcome(Runbook runbook, ProxyAutoDetectMode mode, ILoggingContext logger)
    {
        // Rejects integers cast to the enum that match no member, which would otherwise reach the
        // switch default and silently change nothing.
        if (!Enum.IsDefined(typeof(ProxyAutoDetectMode), mode))
        {
            logger.ReportError("Unknown value given: " + mode.ToString());
            return;
        }

        if(mode == ProxyAutoDetectMode.LeaveAlone)
            return;

        foreach (var user in accountProvider.BuildTranslations(runbook, logger))
        {
            // SetProxyAutoDetect receives a string from WithLoadedHive and uses it as the first
            // path segment under HKEY_USERS.
            RegistryHive.WithLoadedHive(user.UserProfile, logger, SetProxyAutoDetect);
        }

        void SetProxyAutoDetect(string username)
        {
            try
            {
                var registryUserPath = @$"{username}\Software\Microsoft\Windows\CurrentVersion\Internet Settings";

                // Opened writable; if the key is missing, OpenSubKey returns null and this user is
                // skipped without a log entry.
                using (var registryKey = Registry.Users.OpenSubKey(registryUserPath, true))
                {
                    //if we have this key
                    if (registryKey != null)
                    {
                        switch (mode)
                        {
                            case ProxyAutoDetectMode.Clear:
                                registryKey.SetValue("AutoDetect", 0, RegistryValueKind.DWord);
                                logger.ReportInfo("Disabled proxy auto detect");
                                //Toggle off
                                break;
                            case ProxyAutoDetectMode.Set:
                                //Toggle on
                                registryKey.SetValue("AutoDetect", 1, RegistryValueKind.DWord);
                                logger.ReportInfo("Enabled proxy auto detect");
                                break;
                            default:
                                break;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // This message is logged for both Clear and Set failures.
                logger.ReportError(e, "Could not disable proxy auto detect");
            }
        }
    }

  async Task ResetLocalState(string edgeLocalStateFilePath, ILoggingContext logger)
    {
        try
        {
            if (File.Exists(edgeLocalStateFilePath))
            {
                logger.ReportInfo("Clearing Primary Profile from: {0}", edgeLocalStateFilePath);

                var jobj = JObject.Parse(File.ReadAllText(edgeLocalStateFilePath));
                // With errorWhenNoMatch false, a missing profile, info_cache or Default segment
                // yields null instead of throwing.
                var jTokenToRemove = jobj.SelectToken("profile.info_cache.Default", false);


                if (jTokenToRemove != null)
                    jTokenToRemove.Parent.Remove(); //remove it if it exists

                // The file is rewritten even when nothing was removed, compacted to one line
                // without indentation.
                var updatedString = jobj.ToString(Newtonsoft.Json.Formatting.None);
                

                await File.WriteAllTextAsync(edgeLocalStateFilePath, updatedString);
            }
        }
        catch (Exception e)
        {
            // Parse, I/O or access errors are logged and the loop moves on to the next user
            // folder.
            logger.ReportError(e, "Could not update Edge local state file");
        }
     
    }


}
