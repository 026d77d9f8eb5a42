/*
 * Takes a Windows machine out of Entra ID and Active Directory and removes MDM enrollment
 * leftovers. Register drives the sequence. It reads the join state once through Inspect, which
 * parses the output of dsregcmd /status, and leaves each directory that the DirectoryType asks to
 * leave. It then deletes workplace-join keys, MDM registry trees, enrollment task folders and
 * files, Intune device certificates, WinLogon defaults and cloud join keys. Notify separately
 * writes or clears the tenant id and name under the CDJ\AAD key. Several cleanup steps catch and
 * log their own failures so later steps still run; the workplace-join, scheduled-task,
 * enrollment-key and WinLogon steps have no handler, so an exception there leaves Register.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System.Diagnostics;
using System.Management;
using System.Security.Cryptography.X509Certificates;

namespace Migration;

internal class DeviceUnjoiner : IValueInspector
{
    /// <summary>
    /// HKLM trees from which RemoveAzureADMdmEnrollment deletes the child named after each id found
    /// under EnterpriseResourceManager\Tracked. Tracked itself is in the list, so its entries are
    /// removed as well.
    /// </summary>
    private static readonly string[] mdmRegistryPaths =
    {
        @"SOFTWARE\Microsoft\PolicyManager\AdmxInstalled",
        @"SOFTWARE\Microsoft\PolicyManager\Providers",
        @"SOFTWARE\Microsoft\Provisioning\OMADM\Accounts",
        @"SOFTWARE\Microsoft\Provisioning\OMADM\Logger",
        @"SOFTWARE\Microsoft\Provisioning\OMADM\Sessions",
        @"SOFTWARE\Microsoft\EnterpriseResourceManager\Tracked",
        @"SOFTWARE\Microsoft\Enrollments"
    };
    private readonly INextStep actionSource;

    public DeviceUnjoiner(INextStep actionSource)
    {
        this.actionSource = actionSource;
    }

    /// <summary>
    /// Sets the domain join type (CDJ vs HDJ) in registry
    /// </summary>
    public void Notify(string tenantName, string tenantId, ILoggingContext logger)
    {
        // Both values must be non-blank to write. If either is blank, the call clears instead, and
        // it opens rather than creates the key, so a missing key stays missing.
        var setKey = !string.IsNullOrWhiteSpace(tenantName)
                     && !string.IsNullOrWhiteSpace(tenantId);
        using RegistryKey key = setKey
                                    ? Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\CDJ\AAD", true)
                                    : Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\CDJ\AAD", true);
        // OpenSubKey returns null when the key is absent, so a clear on a machine without CDJ\AAD
        // does nothing.
        if(key == null)
        {
            return;
        }

        if (setKey)
        {
            logger.ReportInfo("Setting Cloud Domain Join Info");
            key.SetValue("TenantId", tenantId, RegistryValueKind.String);
            key.SetValue("TenantName", tenantName, RegistryValueKind.String);
        }
        else
        {
            logger.ReportInfo("Clear out Cloud Domain Join Info");
            // Passing false makes deleting an already-absent value a no-op.
            key.DeleteValue("TenantId", false);
            key.DeleteValue("TenantName", false);
        }
    }

    /// <summary>
    /// Perform actions required to leave an Entra ID
    /// </summary>
    public void Register(string tenantId, DirectoryType directoryType, ILoggingContext logger)
    {
        // AllDirectory returns before any inspection or cleanup, so none of the removal steps run
        // for it.
        if (directoryType == DirectoryType.AllDirectory)
        {
            return;
        }

        // The state is read once, before dsregcmd /leave runs. The AD decision below uses this
        // earlier reading, not a fresh one.
        var (isJoined, isDomainJoined) = Inspect(logger);
        if (isJoined && directoryType.ShouldLeaveAzureAd())
        {
            LeaveDomain(logger);
        }

        // Workplace-join cleanup is keyed by tenant id and runs whether or not the device was
        // Entra joined. A null or empty id skips it.
        if (!string.IsNullOrEmpty(tenantId))
        {
            RemoveTenantWorkplaceJoinKeys(tenantId, logger);
        }

        // Leaving AD needs both a reported domain join and a directory type that asks for it.
        if (isDomainJoined)
        {
            if (directoryType.ShouldLeaveActiveDirectory())
            {
                DoWorkGroupJoin(logger);
            }
        }

        // From here every step runs for each DirectoryType other than AllDirectory, even when the
        // device was joined to neither directory.
        RemoveAzureADMdmEnrollment(logger);

        RemoveManagementTasks();

        RemoveIntuneDeviceCertificates(logger);

        RemoveScheduledTasks(logger);

        actionSource.ClearLastLoggedOnUser(logger);

        RemoveDomainKeys(logger);

        RemoveStaleEnrollmentKeys(logger);
    }

    public (bool isJoined, bool isDomainJoined) Inspect(ILoggingContext logger)
    {
        // Without dsregcmd.exe, Entra state can't be read, so isJoined is false and AD membership
        // is judged by name. Machine PC01 with user domain CORP gives (false, true); a local
        // account whose domain is PC01 gives (false, false).
        if (!IsDsRegCmdPresent())
        {
            logger.ReportError("dsregcmd was not found so falling back to checking just if AD joined");
            var computerName = Environment.MachineName;
            var domain = Environment.UserDomainName ?? "WORKGROUP";
            return (false, domain != computerName);
        }
        // Only standard output is redirected and read to the end. No exit code is checked, so the
        // result rests on the printed text alone.
        var process = Process.Start(new ProcessStartInfo { Arguments = "/status", FileName = "dsregcmd", RedirectStandardOutput = true });

        var returnValue = false;
        var domainJoined = false;
        while (process.StandardOutput.ReadLine() is { } line)
        {
            // A line such as "  AzureADJoined : YES " splits on ':' into two parts, and the second
            // trims to YES, giving true. Any other value gives false, and a later matching line
            // overwrites an earlier one.
            if (line.Contains("AzureADJoined : ", StringComparison.OrdinalIgnoreCase))
            {
                returnValue = line.Trim().Split(':')[1].Trim().Equals("YES", StringComparison.OrdinalIgnoreCase);
            }
            if (line.Contains("DomainJoined : ", StringComparison.OrdinalIgnoreCase))
            {
                domainJoined = line.Trim().Split(':')[1].Trim().Equals("YES", StringComparison.OrdinalIgnoreCase);
            }
        }
        return (returnValue, domainJoined);
    }

    private static bool IsDsRegCmdPresent()
    {
        var systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
        var dsRegCmdPath = Path.Combine(systemFolder, "dsregcmd.exe");
        return File.Exists(dsRegCmdPath);
    }

    private void LeaveDomain(ILoggingContext logger)
    {
        try
        {
            logger.ReportInfo("Leaving Entra ID");
            // Blocks until dsregcmd exits. Its exit code isn't checked, so only a failure to start
            // or a thrown exception reaches the error log.
            var process = Process.Start("dsregcmd", "/leave");
            process.WaitForExit();
            logger.ReportInfo("Left Entra ID");
        }
        catch (Exception exc)
        {
            logger.ReportError(exc, "Error Leaving Entra ID");
        }
    }

    private void DoWorkGroupJoin(ILoggingContext logger)
    {
        try
        {
            logger.ReportInfo("Leaving Local AD");

            // Each returned Win32_ComputerSystem instance is unjoined in turn, with its own catch
            // so one failure doesn't stop the others.
            using var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");

            foreach (var mo in searcher.Get())
            {
                var obj = (ManagementObject)mo;
                try
                {
                    var param = obj.GetMethodParameters("UnjoinDomainOrWorkgroup");
                    //FUnJoinOptions is a bit flag, zero value means it will leave domain and won't attempt to delete the local account is was a member of
                    param["FUnjoinOptions"] = 0u;
                    // returnValue is the WMI result code, logged in hex as info. A nonzero code
                    // isn't treated as an error, and the workgroup join still runs.
                    var unjoinOutParams = obj.InvokeMethod("UnjoinDomainOrWorkgroup", param, null);
                    logger.ReportInfo("Completed Leaving Active Directory 0x{unioinResult}", Convert.ToUInt32(unjoinOutParams["returnValue"]).ToString("X"));
                }
                catch (Exception exc)
                {
                    logger.ReportError(exc, "Error Leaving Domain.");
                }
            }

            try
            {
                logger.ReportInfo("Joining WorkGroup.");
                using var newSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");

                foreach (var mo in newSearcher.Get())
                {
                    var obj = (ManagementObject)mo;
                    try
                    {
                        var param = obj.GetMethodParameters("JoinDomainOrWorkgroup");
                        // Only the name is set, so the join targets the workgroup WORKGROUP with
                        // no credentials.
                        param["name"] = "WORKGROUP";

                        var unjoinOutParams = obj.InvokeMethod("JoinDomainOrWorkgroup", param, null);
                        logger.ReportInfo("Completed Workgroup Join 0x{JoinResult}", Convert.ToUInt32(unjoinOutParams["returnValue"]).ToString("X"));
                    }
                    catch (ManagementException exc)
                    {
                        logger.ReportError(exc, "Error Joining Workgroup.");
                    }
                }
            }
            catch (Exception exc)
            {
                logger.ReportError(exc, "Error Joining WorkGroup.");
            }
        }
        catch (Exception exc)
        {
            logger.ReportError(exc, "Error Leaving Domain.");
        }
    }

    private void RemoveTenantWorkplaceJoinKeys(string tenantId, ILoggingContext logger)
    {
        logger.ReportInfo("Removing tenant-related workplace join registry entries for TenantId: " + tenantId);

        // Visits each loaded hive under HKEY_USERS; hives without a WorkplaceJoin key are skipped.
        foreach (var userSid in Registry.Users.GetSubKeyNames())
        {
            var workplaceJoinPath = userSid + @"\SOFTWARE\Microsoft\Windows NT\CurrentVersion\WorkplaceJoin";
            using var workplaceJoinKey = Registry.Users.OpenSubKey(workplaceJoinPath, true);
            if (workplaceJoinKey == null)
            {
                continue;
            }

            using var joinInfoKey = workplaceJoinKey.OpenSubKey("JoinInfo", true);
            if (joinInfoKey != null)
            {
                foreach (var joinInfoName in joinInfoKey.GetSubKeyNames())
                {
                    using var joinInfoEntry = joinInfoKey.OpenSubKey(joinInfoName);
                    // An entry that can't be opened or has no TenantId gives null, which never
                    // equals the non-empty tenantId, so it is kept. Case is ignored.
                    var entryTenantId = joinInfoEntry?.GetValue("TenantId")?.ToString();
                    if (string.Equals(entryTenantId, tenantId, StringComparison.OrdinalIgnoreCase))
                    {
                        // Deleting inside the loop is fine because the names were captured up
                        // front by GetSubKeyNames.
                        joinInfoKey.DeleteSubKeyTree(joinInfoName, false);
                        logger.ReportInfo("Deleted registry key: " + joinInfoKey.Name + "\\" + joinInfoName);
                    }
                }
            }

            using var tenantInfoKey = workplaceJoinKey.OpenSubKey("TenantInfo", true);
            if (tenantInfoKey != null)
            {
                // TenantInfo children are named by the tenant id itself. Only the first
                // case-insensitive match is removed.
                var tenantKeyName = tenantInfoKey.GetSubKeyNames()
                    .FirstOrDefault(name => string.Equals(name, tenantId, StringComparison.OrdinalIgnoreCase));
                if (tenantKeyName != null)
                {
                    tenantInfoKey.DeleteSubKeyTree(tenantKeyName, false);
                    logger.ReportInfo("Deleted registry key: " + tenantInfoKey.Name + "\\" + tenantKeyName);
                }
            }
        }
    }

    private void RemoveIntuneDeviceCertificates(ILoggingContext logger)
    {
        try
        {
            using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);

            // validOnly false means expired or otherwise invalid certificates are matched too.
            var certificates = store.Certificates.Find(X509FindType.FindByIssuerName, "Microsoft Intune MDM Device CA", false);
            foreach (var cert in certificates)
            {
                // Any exception, even on the first certificate, stops the remaining removals and
                // is logged once.
                store.Remove(cert);
            }
        }
        catch (Exception exc)
        {
            logger.ReportError(exc, "Could not remove Intune Device certificates");
        }
    }

    private void RemoveScheduledTasks(ILoggingContext logger)
    {
        using var service = new TaskService();
        // A missing EnterpriseMgmt folder is taken to mean there is nothing to remove.
        var folder = service.GetFolder(@"\Microsoft\Windows\EnterpriseMgmt");

        if (folder == null)
            return;

        logger.ReportInfo("Leaving MDM.");

        foreach (var subFolder in folder.SubFolders)
        {
            // Only GUID-named subfolders are touched. Each is emptied of tasks before its own
            // delete is tried, and every failure is logged as info while the loop continues.
            if (Guid.TryParse(subFolder.Name, out _))
            {
                foreach (var task in subFolder.Tasks)
                {
                    try
                    {
                        subFolder.DeleteTask(task.Name, false);
                    }
                    catch
                    {
                        logger.ReportInfo($"Error deleting task: {task.Name}.");
                    }
                }

                try
                {
                    folder.DeleteFolder(subFolder.Name, false);
                }
                catch
                {
                    logger.ReportInfo($"Error deleting sub folder: {subFolder.Name}.");
                }
            }
        }
    }

    /// <summary>
    /// Deletes the on-disk task directories. Register calls this before RemoveScheduledTasks, which
    /// works through the Task Scheduler service instead.
    /// </summary>
    private void RemoveManagementTasks()
    {
        // Each directory has its own try so a failure on the first doesn't skip the second; errors
        // are dropped without logging.
        try
        {
            var enterpriseMGMT = Environment.ExpandEnvironmentVariables(@"%WINDIR%\System32\Tasks\Microsoft\Windows\EnterpriseMgmt");
            FileSystemHelpers.TryDeleteDirectory(enterpriseMGMT);
        }
        catch (Exception)
        { }

        try
        {
            var enterpriseMGMTNonCritical = Environment.ExpandEnvironmentVariables(@"%WINDIR%\System32\Tasks\Microsoft\Windows\EnterpriseMgmtNonCritical");
            FileSystemHelpers.TryDeleteDirectory(enterpriseMGMTNonCritical);
        }
        catch (Exception)
        { }
    }

    private void RemoveAzureADMdmEnrollment(ILoggingContext logger)
    {
        try
        {
            // Opened read-only because only its subkey names are needed as enrollment ids.
            using var trackedKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\EnterpriseResourceManager\Tracked");
            if (trackedKey == null)
            {
                return;
            }

            // Remove all Entra Mdm keys
            var subKeys = trackedKey.GetSubKeyNames();
            // For each tracked id X, every listed path loses its child X, for example
            // Enrollments\X, Providers\X and Tracked\X itself. Absent paths give null and are
            // skipped, and absent children are ignored.
            foreach (var subkey in subKeys)
            {
                foreach (var keyToClear in mdmRegistryPaths)
                {
                    using var regKeyToClear = Registry.LocalMachine.OpenSubKey(keyToClear, true);
                    regKeyToClear?.DeleteSubKeyTree(subkey, false);
                }
            }
        }
        catch (Exception exc)
        {
            logger.ReportError(exc, "Could not remove Enterprise Resource Manager MDM keys");
        }
    }

    private void RemoveStaleEnrollmentKeys(ILoggingContext logger)
    {
        logger.ReportInfo("Clearing Enrollment");
        using var enrollKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Enrollments", true);
        if (enrollKey == null)
            return;

        // Every value and every subkey under Enrollments is removed, including any left after
        // RemoveAzureADMdmEnrollment; the Enrollments key itself remains.
        var valueNames = enrollKey.GetValueNames();

        foreach (var valueName in valueNames)
        {
            enrollKey.DeleteValue(valueName, false);
        }

        var subKeyNames = enrollKey.GetSubKeyNames();
        foreach (var itemKeyName in subKeyNames)
        {
            enrollKey.DeleteSubKeyTree(itemKeyName, false);
        }
    }

    private void RemoveDomainKeys(ILoggingContext logger)
    {
        var winLogonKey = @"Software\Microsoft\Windows NT\CurrentVersion\WinLogon";

        using var winlogonKey = Registry.LocalMachine.OpenSubKey(winLogonKey, true);
        logger.ReportInfo("Clear out Domain info.");
        if (winlogonKey != null)
        {
            // Values are overwritten with empty strings rather than deleted, so the value names
            // stay present.
            winlogonKey.SetValue("DefaultUserName", string.Empty);
            winlogonKey.SetValue("DefaultDomainName", string.Empty);
            winlogonKey.SetValue("LastUsedUsername", string.Empty);
        }
        else
        {
            logger.ReportInfo("Key value {KeyPath} is null", winLogonKey);
        }

        using var cloudDomainJoinKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control", true);
        logger.ReportInfo("Clear out Cloud Domain Join Info");
        // A missing Control key or CloudDomainJoin subtree is tolerated.
        cloudDomainJoinKey?.DeleteSubKeyTree("CloudDomainJoin", false);
    }
}
