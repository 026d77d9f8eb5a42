using System.Diagnostics;
using Microsoft.Win32;

namespace Migration;

/// <summary>
/// Service for comprehensive Workplace Join cleanup operations
/// </summary>
internal class WorkplaceJoinCleaner : IRetryPolicy
{
    private readonly IAccountProvider _accountProvider;
    private readonly IAgentSettings _agentSettings;

    public WorkplaceJoinCleaner(IAccountProvider accountProvider, IAgentSettings agentSettings)
    {
        _accountProvider = accountProvider;
        _agentSettings = agentSettings;
    }

    /// <summary>
    /// Clear workplace join data from the loaded registry hive of every user profile
    /// </summary>
    public void Retry(Runbook runbook, ILoggingContext logger)
    {
        foreach (var profile in _agentSettings.GetAllProfiles(logger))
        {
            RegistryHive.WithLoadedHive(profile, logger, sid => ClearWorkplaceJoinForUser(sid, logger));
        }
    }

    /// <summary>
    /// Clear workplace join registry keys and token broker folders for a user
    /// </summary>
    /// <param name="sid">User SID to clear registry for</param>
    /// <param name="logger">Logger</param>
    private void ClearWorkplaceJoinForUser(string sid, ILoggingContext logger)
    {
        try
        {
            using var users = Registry.Users.OpenSubKey($"{sid}\\Software\\Microsoft\\Windows NT\\CurrentVersion", writable: true);
            if (users is not null)
            {
                users.DeleteSubKeyTree("WorkplaceJoin", throwOnMissingSubKey: false);
            }

            using var rootSsoTile = Registry.Users.OpenSubKey($"{sid}\\Software\\Microsoft", writable: true);
            rootSsoTile?.DeleteSubKeyTree("IdentityCRL", throwOnMissingSubKey: false);

            using var softwareMicrosoft = Registry.Users.OpenSubKey($"{sid}\\Software\\Microsoft\\Windows\\CurrentVersion", writable: true);
            ClearAADBrokerPluginRegistry(softwareMicrosoft!);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error trying to clear workplace join registry entries");
        }
        
        try
        {
            // Get the user profile path and clear TokenBroker folders
            var path = _agentSettings.GetLocalAppDataPath(sid, CancellationToken.None, logger).GetAwaiter().GetResult();
            if (!string.IsNullOrEmpty(path))
            {
                var TBR = Path.Combine(path, @"Microsoft\TokenBroker");
                var CEH = Path.Combine(path, @"Packages\Microsoft.Windows.CloudExperienceHost_cw5n1h2txyewy");
                
                FileSystemHelpers.TryDeleteDirectory(TBR);
                FileSystemHelpers.TryDeleteDirectory(CEH);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error trying to clear out token broker folder");
        }
    }

    /// <summary>
    /// Clear AAD Broker Plugin registry keys
    /// </summary>
    /// <param name="softwareMicrosoft">Registry key for software microsoft</param>
    private void ClearAADBrokerPluginRegistry(RegistryKey softwareMicrosoft)
    {
        // Get current process handle to adjust the take ownership privilege
        var ptr = Process.GetCurrentProcess().Handle;
        
        // Enable SeTakeOwnershipPrivilege
        PrivilegeHelper.AdjustPrivilege(ptr, "SeTakeOwnershipPrivilege", false);
        
        // Open the AAD subkey with write permissions
        using var getAAD = softwareMicrosoft.OpenSubKey("AAD", writable: true);
        if (getAAD == null)
        {
            return;
        }

        var subkeyName = getAAD.GetSubKeyNames();

        foreach (var name in subkeyName)
        {
            try
            {
                if (RegistryAclHelper.HasSubKeyPermissions(getAAD, name))
                {
                    getAAD.DeleteSubKeyTree(name, throwOnMissingSubKey: false);
                }
            }
            catch (Exception)
            {
                try
                {
                    // Add a FullControl rule allowing the current user
                    RegistryAclHelper.GrantFullControl(getAAD, name);
                    getAAD.DeleteSubKeyTree(name, throwOnMissingSubKey: false);
                }
                catch (Exception)
                {
                }
            }
        }

        try
        {
            // Attempt to delete the AAD key itself
            softwareMicrosoft.DeleteSubKeyTree("AAD");
        }
        catch (System.Exception)
        {
        }
        
        // Drop the privilege again
        PrivilegeHelper.AdjustPrivilege(ptr, "SeTakeOwnershipPrivilege", true);
    }
}
