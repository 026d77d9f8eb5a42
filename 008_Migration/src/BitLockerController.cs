/*
 * Suspends and restores BitLocker key protectors and backs up recovery information for fixed
 * drives through the WMI Win32_EncryptableVolume class. Each public method builds a set of
 * fixed-drive letters from DriveInfo, queries encryptable volumes by ProtectionStatus, and acts
 * only on volumes whose drive letter is in that set. Begin disables protectors on protected
 * volumes, Advance enables them on volumes reporting a zero status, and Complete fetches protector
 * IDs and hands them to the two backup helpers. A nonzero WMI return code is logged as an error
 * and the loop moves on to the next volume.
 */
namespace Migration;

using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.IO;

internal class BitLockerController : IProgressSink
{
    public void Begin(ILoggingContext logger)
    {
        // Later messages in this method go through the named logger returned here. The caller's
        // variable is not reassigned.
        logger = logger.WithName("Disable BitLocker");
        logger.ReportInfo("Disabling the BitLocker protectors");

        // Letters are compared without the colon: a DriveInfo name such as "C:\" becomes "C",
        // which matches WMI's "C:" after the same split. Only fixed drives are kept, so removable
        // and network volumes are skipped even if WMI reports them.
        var allDrives = DriveInfo.GetDrives()
            .Where(d => d.DriveType == DriveType.Fixed)
            .Select(drive => drive.Name.Split(':')[0])
            .ToHashSet();

        // The system folder, for example C:\Windows\system32, has the root "C:\" and so yields
        // "C". This decides which volume gets the extra argument below.
        var systemDrive = Path.GetPathRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System)).Split(':')[0];

        // LIKE '_%' requires a PersistentVolumeID of at least one character. ProtectionStatus <> 0
        // keeps only volumes whose protectors are currently on.
        using var searcher = new ManagementObjectSearcher(@"root\CIMV2\Security\MicrosoftVolumeEncryption", @"SELECT * FROM Win32_EncryptableVolume WHERE PersistentVolumeID LIKE '_%' AND ProtectionStatus <> 0");
        foreach (ManagementObject volume in searcher.Get())
        {
            var driveLetter = volume["DriveLetter"] as string;

            // A volume without a mounted drive letter cannot be matched against the fixed-drive
            // set, so it is skipped.
            if (driveLetter == null)
            {
                continue;
            }

            if (!allDrives.Contains(driveLetter.Split(':')[0]))
            {
                continue;
            }

            logger.ReportInfo("Disabling BitLocker for {0}", driveLetter);

            // Only the system drive's call passes a single argument of 0. Every other drive calls
            // DisableKeyProtectors with no arguments.
            var arguments = driveLetter.Split(':')[0] == systemDrive
                ? new object[] { 0 }
                : new object[0];

            var result = volume.InvokeMethod("DisableKeyProtectors", arguments);

            // A null result is treated like success and produces no log entry.
            if (result == null)
            {
                continue;
            }

            var returnValue = (uint)result;

            // Zero is the success code. Any other value is logged in uppercase hexadecimal, and
            // the loop continues with the next volume.
            if (returnValue == 0)
            {
                continue;
            }

            logger.ReportError("Could not disable BitLocker protectors, error code is 0x{0}", returnValue.ToString("X"));
        }
    }

    public void Advance(ILoggingContext logger)
    {
        logger = logger.WithName("Enable BitLocker");
        logger.ReportInfo("Enabling the BitLocker protectors");

        var allDrives = DriveInfo.GetDrives()
            .Where(d => d.DriveType == DriveType.Fixed)
            .Select(drive => drive.Name.Split(':')[0])
            .ToHashSet();

        using ManagementObjectSearcher searcher = new(@"root\CIMV2\Security\MicrosoftVolumeEncryption", @"SELECT * FROM Win32_EncryptableVolume WHERE PersistentVolumeID LIKE '_%' AND ProtectionStatus = 0");

        // This query is the inverse of Begin's: ProtectionStatus = 0 selects volumes whose
        // protectors are off.
        foreach (ManagementObject volume in searcher.Get())
        {
            var driveLetter = volume["DriveLetter"] as string;

            if (driveLetter == null)
            {
                continue;
            }

            if (!allDrives.Contains(driveLetter.Split(':')[0]))
            {
                continue;
            }

            logger.ReportInfo("Enabling BitLocker protector for {0}", driveLetter);

            // No input parameters are passed. The output object's returnValue is converted to
            // uint, and 0 counts as success.
            var result = volume.InvokeMethod("EnableKeyProtectors", null, InvokeOptionsHolder.Options);

            var returnValue = Convert.ToUInt32(result["returnValue"]);

            if (returnValue == 0)
            {
                continue;
            }

            logger.ReportError("Could not enable BitLocker protectors, error code 0x{0}", returnValue.ToString("X"));
        }
    }

    public void Complete(ILoggingContext logger)
    {
        logger = logger.WithName("Save BitLocker Protectors");

        var allDrives = DriveInfo.GetDrives()
            .Where(d => d.DriveType == DriveType.Fixed)
            .Select(drive => drive.Name.Split(':')[0])
            .ToHashSet();

        // Unlike the other two queries, this one has no PersistentVolumeID filter and selects
        // every volume whose protection status is nonzero.
        using var searcher = new ManagementObjectSearcher(@"root\CIMV2\Security\MicrosoftVolumeEncryption", @"SELECT * FROM Win32_EncryptableVolume WHERE ProtectionStatus != 0");
        {
            foreach (ManagementObject volume in searcher.Get())
            {
                var driveLetter = volume["DriveLetter"] as string;

                if (driveLetter == null)
                {
                    continue;
                }

                if (!allDrives.Contains(driveLetter.Split(':')[0]))
                {
                    continue;
                }

                var parameters = volume.GetMethodParameters("GetKeyProtectors");
                // Setting KeyProtectorType to 3 limits the returned IDs to protectors of that
                // type, so only those are backed up.
                parameters["KeyProtectorType"] = 3;
                var result = volume.InvokeMethod("GetKeyProtectors", parameters, InvokeOptionsHolder.Options);
                var protectorIds = result["VolumeKeyProtectorID"] as string[];

                // A missing or empty ID array logs an error and skips both backups for this drive.
                if (protectorIds == null || protectorIds.Length == 0)
                {
                    logger.ReportError("Could not get key protectors for {0}", driveLetter);
                    continue;
                }

                // The Active Directory backup runs first. The cloud-domain backup runs after it
                // regardless of its outcome.
                BackupToActiveDirectory(volume, driveLetter, protectorIds, logger);
                BackupToCloudDomain(volume, driveLetter, protectorIds, logger);
            }
        }
    }

    /// <summary>
    /// Runs mofcomp on the encryptable-volume MOF file in a hidden window with both output streams
    /// captured, and returns true only when the exit code is 0. A nonzero exit logs the code plus
    /// any non-empty stdout and stderr, while success logs stdout only when it has text. Any
    /// exception, such as mofcomp failing to start, is logged and yields false.
    /// </summary>
    private bool CompileMof(ILoggingContext logger)
    {
        try
        {
            ProcessStartInfo startInfo = new("mofcomp", "c:\\Windows\\System32\\wbem\\win32_encryptablevolume.mof")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            using var process = Process.Start(startInfo);
            process.WaitForExit();
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();

            if (process.ExitCode != 0)
            {
                logger.ReportError($"MOF compilation failed with exit code {process.ExitCode}.");

                if (!string.IsNullOrEmpty(output))
                {
                    logger.ReportError("Standard Output: " + output);
                }

                if (!string.IsNullOrEmpty(error))
                {
                    logger.ReportError("Standard Error: " + error);
                }
            }
            else if (!string.IsNullOrEmpty(output))
            {
                logger.ReportInfo("MOF compilation succeeded. Output: " + output);
            }

            return process.ExitCode == 0;
        }
        catch (Exception exception)
        {
            logger.ReportError(exception, "Could not compile MOF file due to an exception.");
            return false;
        }
    }

    /// <summary>
    /// Backs up recovery information for each protector ID separately and fetches fresh method
    /// parameters for every call. A nonzero return code is logged in hex, and the remaining IDs are
    /// still processed.
    /// </summary>
    private void BackupToActiveDirectory(
        ManagementObject volume,
        string driveLetter,
        string[] protectorIds,
        ILoggingContext logger)
    {
        logger.ReportInfo("Backing up recovery information to Active Directory for drive {0}", driveLetter);

        foreach (var protectorId in protectorIds)
        {
            var parameters = volume.GetMethodParameters("BackupRecoveryInformationToActiveDirectory");
            parameters["VolumeKeyProtectorID"] = protectorId;
            var result = volume.InvokeMethod("BackupRecoveryInformationToActiveDirectory", parameters, InvokeOptionsHolder.Options);
            var returnValue = Convert.ToUInt32(result["returnValue"]);

            if (returnValue != 0)
            {
                logger.ReportError("Could not back up recovery information to Active Directory, error code 0x{0}", returnValue.ToString("X"));
            }
        }
    }

    /// <summary>
    /// Works like the Active Directory backup but calls the cloud-domain method: one call per
    /// protector ID, with each failure logged without stopping the rest.
    /// </summary>
    private void BackupToCloudDomain(
        ManagementObject volume,
        string driveLetter,
        string[] protectorIds,
        ILoggingContext logger)
    {
        logger.ReportInfo("Backing up recovery information to Cloud Domain for drive {0}", driveLetter);

        foreach (var protectorId in protectorIds)
        {
            var parameters = volume.GetMethodParameters("BackupRecoveryInformationToCloudDomain");
            parameters["VolumeKeyProtectorID"] = protectorId;
            var result = volume.InvokeMethod("BackupRecoveryInformationToCloudDomain", parameters, InvokeOptionsHolder.Options);
            var returnValue = Convert.ToUInt32(result["returnValue"]);

            if (returnValue != 0)
            {
                logger.ReportError("Could not back up recovery information to Cloud Domain, error code 0x{0}", returnValue.ToString("X"));
            }
        }
    }
}
