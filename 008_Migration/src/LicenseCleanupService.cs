/*
 * Repoints rights-management licensing on this machine from one or more source hosts to a target
 * host by rewriting registry entries and clearing cached client state. EnqueuePackagesAsync first
 * rebuilds the machine-wide MSDRM and MSIPC service locations in both the native and Wow6432Node
 * views, then adds per-source licensing redirections, then walks each user returned by the account
 * provider. For each user, Office DRM values and keys are deleted and rewritten under that user's
 * hive in HKEY_USERS, and cached .drm files and the MSIPC folder under local app data are removed.
 * Only file and folder deletion failures are counted, and they mark the runbook as needing a
 * restart.
 */
using Microsoft.Win32;

namespace Migration;

internal class LicenseCleanupService : IPackageQueue
{
    /// <summary>
    /// Supplies the per-user targets whose hives DeleteUserKeys loads one at a time.
    /// </summary>
    private readonly IAccountProvider accountProvider;
    /// <summary>
    /// Used with processManager only to resolve a user's local app data path through the channel
    /// for that user's SID.
    /// </summary>
    private readonly IAgentSettings agentSettings;
    private readonly IProcessManager processManager;

    public LicenseCleanupService(IAccountProvider accountProvider, IAgentSettings agentSettings, IProcessManager processManager)
    {
        this.accountProvider = accountProvider;
        this.agentSettings = agentSettings;
        this.processManager = processManager;
    }

    /// <summary>
    /// The machine-wide registry steps run synchronously before the per-user pass is awaited; the
    /// stopping token reaches only the local app data lookup.
    /// </summary>
    public async Task EnqueuePackagesAsync(List<string> sourceHosts, string targetHost, Runbook runbook, ILoggingContext logger, CancellationToken stoppingToken)
    {
        var dispositionRedirectionUrl = $"https://{targetHost}/_wmcs/";
        // The trailing backslash matters because subkey names are appended directly to these
        // paths.
        var microsoftMdrmServiceLocation = @"Software\Microsoft\MSDRM\ServiceLocation\";
        var w6432MdrmServiceLocation = @"Software\Wow6432Node\Microsoft\MSDRM\ServiceLocation\";
        var microsoftMsipcServiceLocation = @"Software\Microsoft\MSIPC\ServiceLocation\";
        var w6432MsipcServiceLocation = @"Software\Wow6432Node\Microsoft\MSIPC\ServiceLocation\";
        // Must run before the loop below, because ConfigureRegistry deletes the whole
        // ServiceLocation trees and would erase any LicensingRedirection values written earlier.
        ConfigureRegistry(microsoftMdrmServiceLocation, microsoftMsipcServiceLocation, dispositionRedirectionUrl);
        ConfigureRegistry(w6432MdrmServiceLocation, w6432MsipcServiceLocation, dispositionRedirectionUrl);
        
        foreach (var sourceHost in sourceHosts)
        {
            var drmRedirectionUrl = $"https://{sourceHost}/wmcs/licensing";
            var microsoftMdrmKey = microsoftMdrmServiceLocation + @"LicensingRedirection";
            var w6432MdrmKey = w6432MdrmServiceLocation + @"LicensingRedirection";
            var microsoftMsipcKey = microsoftMsipcServiceLocation + @"LicensingRedirection";
            var w6432MsipcKey = w6432MsipcServiceLocation + @"LicensingRedirection";
            // The same pair is written to all four keys so that both registry views of both client
            // stacks redirect alike.
            WriteLocalMachineKey(microsoftMdrmKey, drmRedirectionUrl, dispositionRedirectionUrl + "licensing");
            WriteLocalMachineKey(w6432MdrmKey, drmRedirectionUrl, dispositionRedirectionUrl + "licensing");
            WriteLocalMachineKey(microsoftMsipcKey, drmRedirectionUrl, dispositionRedirectionUrl + "licensing");
            WriteLocalMachineKey(w6432MsipcKey, drmRedirectionUrl, dispositionRedirectionUrl + "licensing");
        }

        await DeleteUserKeys(sourceHosts, targetHost, runbook, logger, stoppingToken);
    }

    /// <summary>
    /// As called, firstLocation is the MSDRM tree and secondLocation the MSIPC tree; Activation is
    /// written only under MSDRM, while EnterpriseCertification and EnterprisePublishing go under
    /// both, certification keys taking the certification URL and publishing keys the licensing URL.
    /// </summary>
    private void ConfigureRegistry(string firstLocation, string secondLocation, string serviceLocation)
    {
        // Passing false makes a missing tree a no-op instead of an exception.
        Registry.LocalMachine.DeleteSubKeyTree(firstLocation, false);
        Registry.LocalMachine.DeleteSubKeyTree(secondLocation, false);
        Registry.LocalMachine.DeleteSubKeyTree(firstLocation + "LicensingRedirection", false);
        
        // Activation
        WriteLocalMachineKey(firstLocation + "Activation", string.Empty, serviceLocation + "certification");

        // EnterpriseCertification
        WriteLocalMachineKey(firstLocation + "EnterpriseCertification", string.Empty, serviceLocation + "certification");

        // EnterprisePublishing
        WriteLocalMachineKey(firstLocation + "EnterprisePublishing", string.Empty, serviceLocation + "licensing");

        // EnterpriseCertification
        WriteLocalMachineKey(secondLocation + "EnterpriseCertification", string.Empty, serviceLocation + "certification");

        // EnterprisePublishing
        WriteLocalMachineKey(secondLocation + "EnterprisePublishing", string.Empty, serviceLocation + "licensing");
    }
    
    /// <summary>
    /// Failure flags from every user are combined, and a restart is requested on the runbook only
    /// when at least one user's file cleanup failed.
    /// </summary>
    private async Task DeleteUserKeys(List<string> sourceHosts, string targetHost, Runbook runbook, ILoggingContext logger, CancellationToken stoppingToken)
    {
        var anyFailed = false;

        foreach (var target in accountProvider.BuildTranslations(runbook, logger))
        {
            await RegistryHive.WithLoadedHiveAsync(target, logger, async (userSid, _) =>
            {
                // The non-short-circuit | means the cleanup is still awaited for this user even
                // after an earlier user failed.
                anyFailed = anyFailed | await EnumerateFilesInRunbook(sourceHosts, targetHost, target.UserProfile, userSid, logger, stoppingToken);
            }, false);
        }

        if (anyFailed)
        {
            runbook.IsRestartRequired = true;
        }
    }
    
    /// <summary>
    /// Order matters here: LicenseServerRedirection and the 15.0 and 16.0 DRM keys are deleted
    /// first and then recreated holding only target URLs, so stale entries do not survive. The
    /// result comes solely from the local app data cleanup; registry failures never affect it.
    /// </summary>
    private async Task<bool> EnumerateFilesInRunbook(List<string> sourceHosts, string targethosts, UserProfile profile, string userSid, ILoggingContext logger, CancellationToken stoppingToken)
    {
        var dispositionRedirectionUrl = $"https://{targethosts}/_wmcs/";
        
        logger.ReportInfo("Deleting User Keys");
        const string DrmUserRegistryLocation1 = @"Software\Microsoft\Office\12.0\Common\DRM";
        // Each delete addresses HKEY_USERS\{userSid}\path, treats a missing key or value as
        // nothing to do and swallows exceptions, so every later step still runs.
        DeleteRegistryValue(userSid, DrmUserRegistryLocation1, "CachedCorpLicenseServer");
        const string DrmUserRegistryLocation2 = @"Software\Microsoft\Office\14.0\Common\DRM";
        DeleteRegistryValue(userSid, DrmUserRegistryLocation2, "CachedCorpLicenseServer");
        const string DrmUserRegistryLocation3 = @"Software\Microsoft\Office\14.0\Common\DRM\ServiceLocations";
        DeleteRegistryKey(userSid, DrmUserRegistryLocation3);
        const string DrmUserRegistryLocation4 = @"Software\Microsoft\Office\14.0\Common\DRM";
        DeleteRegistryValue(userSid, DrmUserRegistryLocation4, "DefaultServer");
        const string DrmUserRegistryLocation5 = @"Software\Microsoft\Office\14.0\Common\DRM";
        DeleteRegistryValue(userSid, DrmUserRegistryLocation5, "DefaultServerUrl");
        const string DrmUserRegistryLocation6 = @"Software\Microsoft\Office\15.0\Common\DRM";
        DeleteRegistryKey(userSid, DrmUserRegistryLocation6);
        const string DrmUserRegistryLocation7 = @"Software\Microsoft\Office\16.0\Common\DRM";
        DeleteRegistryKey(userSid, DrmUserRegistryLocation7);
        const string DrmUserRegistryLocation8 = @"Software\Classes\Local Settings\Software\Microsoft\MSIPC";
        DeleteRegistryKey(userSid, DrmUserRegistryLocation8);
        const string DrmUserRegistryLocation9 = @"Software\Classes\Microsoft.IPViewerChildMenu\shell";
        DeleteRegistryKey(userSid, DrmUserRegistryLocation9);
        const string DrmUserRegistryLocation10 = @"Software\Microsoft\Office\14.0\Common\DRM\LicenseServerRedirection";
        DeleteRegistryKey(userSid, DrmUserRegistryLocation10);
        const string DrmUserRegistryLocation11 = @"Software\Microsoft\MSDRM\TemplateManagement";
        DeleteRegistryKey(userSid, DrmUserRegistryLocation11);
        
        // Process LicensingRedirection from source
        foreach (var sourceHost in sourceHosts)
        {
            var sourceRedirectionUrl = $"https://{sourceHost}/wmcs/";
            
            const string MdrmServicelocations = @"Software\Microsoft\Office\14.0\Common\DRM\LicenseServerRedirection";
            // Writes one value per source host into the key deleted above, the same value name and
            // data pattern as the machine-wide redirection.
            WriteRegistryKey($"{userSid}\\{MdrmServicelocations}", sourceRedirectionUrl + "licensing", dispositionRedirectionUrl + "licensing");
        }
        const string DrmUserRegistryLocation12 = @"Software\Microsoft\Office\15.0\Common\DRM";
        // The 15.0 and 16.0 DRM keys, removed above, come back with a single value pointing at the
        // target licensing URL.
        WriteRegistryKey($"{userSid}\\{DrmUserRegistryLocation12}", string.Empty, dispositionRedirectionUrl + "licensing");
        const string DrmUserRegistryLocation13 = @"Software\Microsoft\Office\16.0\Common\DRM";
        WriteRegistryKey($"{userSid}\\{DrmUserRegistryLocation13}", string.Empty, dispositionRedirectionUrl + "licensing");

        return await ClearLocalAppDataFolders(profile, userSid, logger, stoppingToken);
    }

    /// <summary>
    /// Returns true when any .drm file or the MSIPC folder could not be deleted; returns false
    /// without deleting anything when no local app data path can be found.
    /// </summary>
    private async Task<bool> ClearLocalAppDataFolders(UserProfile profile, string userSid, ILoggingContext logger, CancellationToken stoppingToken)
    {
        var anyFailed = false;
        logger.ReportInfo("Clearing local appdata.");

        var localAppDataPath = await agentSettings.GetLocalAppDataPathForSession(processManager.GetChannel(userSid), userSid, stoppingToken, logger);
        if (localAppDataPath == null)
        {
            // Falls back to ProfileImagePath plus AppData\Local, which stays null when the profile
            // has no image path.
            localAppDataPath = profile.ProfileImagePath == null ? null : Path.Combine(profile.ProfileImagePath, "AppData\\Local");
            logger.ReportWarning("Could not pick up LocalAppData folder, assuming {0}", localAppDataPath);
        }

        if (localAppDataPath == null)
        {
            logger.ReportWarning("Could not pick up LocalAppData folder");
        }
        else
        {
            // Look into localappdata for msdrm
            var msdrmFile = Path.Combine(localAppDataPath, @"Microsoft\DRM");
            if (Directory.Exists(msdrmFile))
            {
                // IgnoreInaccessible skips folders that cannot be read instead of throwing, and
                // recursion picks up .drm files in nested folders.
                foreach (var file in Directory.EnumerateFiles(msdrmFile, "*.drm", new EnumerationOptions() { IgnoreInaccessible = true, RecurseSubdirectories = true }))
                {
                    anyFailed = anyFailed | !FileSystemHelpers.TryDeleteFile(file);
                }
            }

            // Look into localappdata for msipc
            var msipcFile = Path.Combine(localAppDataPath, @"Microsoft\MSIPC");
            // The MSIPC folder is removed as a whole, and its result counts toward the failure
            // flag.
            anyFailed = anyFailed | !FileSystemHelpers.TryDeleteDirectory(msipcFile);
        }

        return anyFailed;
    }
    
    /// <summary>
    /// keyPath already starts with the user's SID; CreateSubKey opens the key or creates any
    /// missing part, and every exception is swallowed so one failed write does not stop the next.
    /// </summary>
    private static void WriteRegistryKey(string keyPath, string key, string value)
    {
        try
        {
            using var microsoftKey = Registry.Users.CreateSubKey(keyPath, true);
            microsoftKey.SetValue(key, value);
        }
        catch (Exception e)
        {
        }
    }
    
    /// <summary>
    /// Same as WriteRegistryKey but rooted at HKEY_LOCAL_MACHINE.
    /// </summary>
    private static void WriteLocalMachineKey(string keyPath, string key, string value)
    {
        try
        {
            using var microsoftKey = Registry.LocalMachine.CreateSubKey(keyPath, true);
            microsoftKey.SetValue(key, value);
        }
        catch (Exception e)
        {
        }
    }

    private static void DeleteRegistryKey(string userSid, string registryLocation1)
    {
        try
        {
            // DeleteSubKeyTree removes the key with all its subkeys, and false makes a missing key
            // a no-op.
            Registry.Users.DeleteSubKeyTree(userSid + @"\" + registryLocation1, false);
        }
        catch (Exception e)
        {
        }
    }
    
    private static void DeleteRegistryValue(string userSid, string registryLocation, string valueName)
    {
        try
        {
            using var softwareKey = Registry.Users.OpenSubKey(userSid + @"\" + registryLocation, true);
            // OpenSubKey returns null when the key is absent, hence the null-conditional call, and
            // false makes a missing value a no-op.
            softwareKey?.DeleteValue(valueName, false);
        }
        catch (Exception e)
        {
        }
    }
}
