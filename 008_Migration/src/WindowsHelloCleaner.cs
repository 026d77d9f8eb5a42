/*
 * Removes Windows Hello state during migration in three steps that Process runs in order. It
 * deletes the files under the LocalService Ngc folder, then deletes the top-level .dat files in
 * WinBioDatabase while WbioSrvc is stopped. Last, it deletes the TokenBroker DefaultAccount
 * registry key for each profile from the account provider. The first two steps catch and log their
 * own errors, so a failure there does not stop later steps.
 */
using System.ServiceProcess;
using Microsoft.Win32;

namespace Migration;

internal class WindowsHelloCleaner : IProcessor
{
    private static string ngcFolderPath;
    private static string whfbBiometricDataPath;
    private static string whfbBiometricDataOldPath;
    private static string whfbDataPath;
    private readonly IAccountProvider accountProvider;
    /// <summary>
    /// Set by Process and used by every helper except DeleteDefaultAccount, so it is null until
    /// Process has run.
    /// </summary>
    private ILoggingContext logger;

    public WindowsHelloCleaner(IAccountProvider accountProvider)
    {
        this.accountProvider = accountProvider;
    }

    public void Process(Runbook config, ILoggingContext logger)
    {
        this.logger = logger;
        try
        {
            // A machine without the Ngc folder skips file cleanup and goes straight on to the
            // biometric and registry steps.
            if (Directory.Exists(@"C:\Windows\ServiceProfiles\LocalService\AppData\Local\Microsoft\Ngc\"))
            {
                bool hadFailures = DeleteWindowsHelloFiles(@"C:\Windows\ServiceProfiles\LocalService\AppData\Local\Microsoft\Ngc\");   
            }
        }
        catch (Exception ex)
        {
            logger.ReportError(ex, "Error trying to clear WHFB files");
        }
        
        CleanupWindowsHelloEnrollments();

        // Each profile goes to RegistryHive.WithLoadedHive, and the callback receives a hive path
        // that DeleteDefaultAccount opens under HKEY_USERS.
        foreach (var profile in accountProvider.BuildTranslations(config, logger))
        {
            var isSuccess = RegistryHive.WithLoadedHive(profile, logger, hivePath => DeleteDefaultAccount(hivePath, logger));
        }
    }
    
    private void CleanupWindowsHelloEnrollments()
    {
        try
        {
            const string whfbDataPath = @"C:\Windows\System32\WinBioDatabase";

            if (!Directory.Exists(whfbDataPath))
            {
                logger.ReportInfo($"WHFB biometric data folder does not exist so skipping removal. Expected location: {whfbDataPath}");
                return;
            }

            bool wasWbioSrvcRunning = TryStopWbioSrvc();

            // TopDirectoryOnly limits deletion to .dat files directly in the folder. Subfolders
            // are left untouched.
            var dataFiles = Directory.EnumerateFiles(whfbDataPath, "*.dat", SearchOption.TopDirectoryOnly);
            foreach (var filePath in dataFiles)
            {
                FileSystemHelpers.TryDeleteFile(filePath);
            }

            // Logged whatever TryDeleteFile returned for each file.
            logger.ReportInfo($"Removed WHFB biometric data under: {whfbDataPath}");

            // The service is restarted only if TryStopWbioSrvc stopped it, so a service that was
            // already stopped stays stopped.
            if (wasWbioSrvcRunning)
            {
                TryStartWbioSrvc();
            }
        }
        catch (Exception ex)
        {
            logger.ReportError(ex, "Error trying to clear WHFB biometric data");
        }
    }

    
    private bool TryStopWbioSrvc()
    {
        try
        {
            using var wbioSrvc = new ServiceController("WbioSrvc");

            // A service in any state other than Running is left alone, and the method returns
            // false.
            if (wbioSrvc.Status == ServiceControllerStatus.Running)
            {
                wbioSrvc.Stop();
                // If the service is not Stopped within one minute, WaitForStatus throws. The catch
                // then logs it and returns false, so no restart is attempted.
                wbioSrvc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
                return true;
            }
        }
        catch (Exception ex)
        {
            logger.ReportError(ex, "Unexpected error while stopping the WbioSrvc service");
        }

        return false;
    }

    private void TryStartWbioSrvc()
    {
        try
        {
            using var wbioSrvc = new ServiceController("WbioSrvc");

            // Start is not awaited; the method returns without waiting for Running.
            if (wbioSrvc.Status == ServiceControllerStatus.Stopped)
            {
                wbioSrvc.Start();
            }
        }
        catch (Exception ex)
        {
            logger.ReportError(ex, "Unexpected error while starting the WbioSrvc service");
        }
    }

    /// <summary>
    /// Recurses into each subdirectory first, which deletes that subdirectory's files and then the
    /// subdirectory. It then deletes any remaining files at any depth, skipping inaccessible
    /// entries. Returns true if a deletion in this call's own loops failed. Results of the
    /// recursive calls are discarded, and an exception returns false.
    /// </summary>
    private bool DeleteWindowsHelloFiles(string folderPath)
    {
        try
        {
            // Remove all files and subdirectories in
            // C:\Windows\ServiceProfiles\LocalService\AppData\Local\Microsoft\Ngc\.
            var hadFailures = false;

            // Delete files in subdirectories
            logger.ReportInfo("Removing WindowsHello files under {0}", folderPath);
            
            foreach (var subdirectory in Directory.GetDirectories(folderPath))
            {
                DeleteWindowsHelloFiles(subdirectory);
            }
            
            foreach (var file in Directory.EnumerateFiles(folderPath, "*", new EnumerationOptions()
                     {
                         IgnoreInaccessible = true, RecurseSubdirectories = true
                     }))
            {
                hadFailures |= !FileSystemHelpers.TryDeleteFile(file);
            }
            
            // Remove subdirectories
            if (!folderPath.Equals(@"C:\Windows\ServiceProfiles\LocalService\AppData\Local\Microsoft\Ngc\",
                    StringComparison.OrdinalIgnoreCase))
            {
                hadFailures |= !FileSystemHelpers.TryDeleteDirectory(folderPath);
            }

            return hadFailures;
        }
        catch (Exception ex)
        {
            logger.ReportError(ex, "Error trying to clear WHFB files");
            return false;
        }
    }

    private static void DeleteDefaultAccount(string hivePath, ILoggingContext logger)
    {
        var subKey = hivePath + @"\SOFTWARE\Microsoft\IdentityCRL\TokenBroker\";

        try
        {
            // Opened writable so that DeleteSubKeyTree can run. A missing TokenBroker key returns
            // silently.
            using (var key = Registry.Users.OpenSubKey(subKey, true))
            {
                if (key == null)
                {
                    return;
                }

                // Passing false means an absent DefaultAccount subkey does not throw, but the next
                // line still logs a removal.
                key.DeleteSubKeyTree("DefaultAccount", false);
                logger.ReportInfo("Removed DefaultAccount for {0}", hivePath);
            }
        }
        catch (Exception ex)
        {
            logger.ReportError(ex, "Error trying to clear default account");
        }
    }
}
