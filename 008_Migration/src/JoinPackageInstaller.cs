/*
 * Prepares and installs a Windows provisioning package that joins the device, running PowerShell
 * provisioning cmdlets as child processes through the package installer. TryProcessAsync builds or
 * reuses the package. It either hands a decrypted bulk enrollment token to the audit writer along
 * with a fixed package path, or it decrypts, hash-checks and writes a supplied package into the
 * runbook's folder, and then validates the result. The validated relative path is kept in the
 * phase's StoredPackageFileName, which TryHandleAsync later reads, so TryProcessAsync must succeed
 * first. Installing enables the device policy value that permits adding packages, then removes any
 * installed package with the same file name.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Migration;

internal class JoinPackageInstaller(
    IBulkTokenDecryptor bulkTokenDecryptor,
    FileStore fileStore,
    IPackageInstaller packageInstaller,
    IAuditWriter auditWriter) : IAsyncProcessor
{
    /// <summary>
    /// Resolves under the system directory, for example
    /// C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe. Every cmdlet call below runs this
    /// executable.
    /// </summary>
    private static readonly string PowerShellExe =
        Path.Combine(Environment.SystemDirectory, "WindowsPowerShell", "v1.0", "powershell.exe");

    public async Task<bool> TryProcessAsync(Runbook runbook, DomainJoinRunbook2 runbookPhase, bool forcePackageCreation,
        ILoggingContext logger)
    {
        // No step can run without the executable, so the phase reports not-ready instead of
        // throwing.
        if (!File.Exists(PowerShellExe))
        {
            logger.ReportWarning("Powershell executable could not be found at: {exe}", PowerShellExe);
            return false;
        }

        string? ppkgFile;
        // The package is rebuilt when forced or when no validated path survives from an earlier
        // run; otherwise the stored path is reused and only revalidated.
        if (forcePackageCreation || runbookPhase.StoredPackageFileName is null)
        {
            if (runbookPhase.EntraIdJoinType == EntraIdJoinKind.BulkEnrollment)
            {
                // The path is relative to the file store and scoped by runbook id, so each runbook
                // gets its own fixed file name. ValidatePackage later checks that a file exists at
                // this path.
                ppkgFile = $"{runbook.Id}\\EntraJoinPackage.ppkg";
                var packagePath = fileStore.GetFullPath(ppkgFile);
                auditWriter.WriteAudit(runbook.Name, packagePath, DecryptBulkToken(runbookPhase),
                    runbookPhase.EntraIdAuthorityUrl ?? "https://login.microsoftonline.com/common", logger);
            }
            else
            {
                logger.ReportInfo("Joining using custom provisioning package");
                var packageFile = bulkTokenDecryptor.Unprotect(runbookPhase.JoinDirectoryPackageFile);

                // The decrypted bytes must match the stored SHA-256 hash exactly before anything
                // is written to disk.
                if (!SHA256.HashData(packageFile).SequenceEqual(runbookPhase.JoinDirectoryPackageFileHash))
                {
                    throw new InvalidDataException("Join package file hash does not match the expected value.");
                }

                // Apostrophes are stripped from the name because the path is later embedded in
                // single-quoted PowerShell strings.
                ppkgFile = await Download(runbook, packageFile, runbookPhase.JoinDirectoryPackageFileName.Replace("'", string.Empty), logger);
            }
        }
        else
        {
            ppkgFile = runbookPhase.StoredPackageFileName;
        }

        // Clearing the stored name on failure makes the next call take the rebuild branch, since a
        // null name forces creation.
        var packageValid = await ValidatePackage(ppkgFile, logger);

        if (packageValid)
        {
            runbookPhase.StoredPackageFileName = ppkgFile;
        }
        else
        {
            runbookPhase.StoredPackageFileName = null;
        }

        return packageValid;
    }

    /// <summary>
    /// Depends on the StoredPackageFileName set by a successful TryProcessAsync; a null name yields
    /// false.
    /// </summary>
    public async Task<bool> TryHandleAsync(Runbook runbook, DomainJoinRunbook2 runbookPhase, ILoggingContext logger)
    {
        return await AddProvisioningPackage(runbook, runbookPhase.StoredPackageFileName, logger);
    }

    private string DecryptBulkToken(DomainJoinRunbook2 runbookPhase)
    {
        try
        {
            // Any failure while unprotecting or decoding is rethrown as InvalidDataException, so
            // callers see one exception type.
            return Encoding.UTF8.GetString(bulkTokenDecryptor.Unprotect(runbookPhase.EntraIdBulkEnrollmentToken));
        }
        catch (Exception)
        {
            throw new InvalidDataException("Could not decrypt the bulk enrollment token");
        }
    }

    /// <summary>
    /// PowerShell single-quoted strings escape a quote by doubling it, so O'Neil becomes O''Neil;
    /// null stays null.
    /// </summary>
    private static string? EscapeLiteral(string? value) => value?.Replace("'", "''");

    /// <summary>Uninstalls the running package if it exists, and then installs the new package</summary>
    private async Task<bool> AddProvisioningPackage(Runbook runbook, string? packageFileName, ILoggingContext logger)
    {
        // The policy value has to permit packages before Add-ProvisioningPackage is attempted.
        AllowAddPPKG(logger);
        var packagePath = fileStore.GetFullPath(packageFileName);
        if (packageFileName == null)
        {
            return false;
        }

        var packageName = Path.GetFileName(packageFileName);
        // Matching by file name means a reinstall of the same package replaces the earlier copy
        // rather than adding a second one.
        var packageId = await GetExistingPackageId(packageName, logger);
        if (!string.IsNullOrEmpty(packageId))
        {
            await UninstallExistingPackage(runbook, packageId, logger);
        }

        logger.ReportInfo("Adding the join package {0}", packageName);
        // With ErrorActionPreference set to Stop and explicit throws, PowerShell ends with a
        // nonzero exit code when a cmdlet fails, when no result comes back, or when any
        // ProvxmlResult has a LastResult other than 'Success'. That exit code is the only failure
        // signal checked below.
        var psResult = await packageInstaller.InstallPackageAsync(PowerShellExe,
            "-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command \"" +
            $"$ErrorActionPreference='Stop'; " +
            $"$result = Add-ProvisioningPackage -PackagePath '{EscapeLiteral(packagePath)}' -QuietInstall -ForceInstall; " +
            $"if ($null -eq $result -or $null -eq $result.Result) {{ " +
            $"throw 'Provisioning package install did not return a valid result.' }}" +
            $"foreach ($xmlResult in $result.Result.ProvxmlResults) {{ " +
            $"    if ($null -eq $xmlResult) {{ throw 'No provisioning result returned.' }} " +
            $"    if ($xmlResult.LastResult -ne 'Success') {{ " +
            $"        throw ('Provisioning failed: ' + $xmlResult) " +
            $"    }} " +
            $"}}\"", CancellationToken.None);

        if (psResult.ExitCode != 0)
        {
            logger.ReportWarning("Error adding {0} Package: {1} \r\n {2}",
                Path.GetFileName(packageFileName), psResult.StandardOutput, psResult.StandardError);
            return false;
        }

        logger.ReportInfo("Join package added successfully");

        return true;
    }

    /// <summary>Tries to get the Id of an already provisioned packaged or method</summary>
    private async Task<string> GetExistingPackageId(string packageFileName, ILoggingContext logger)
    {
        // Get the Package installed
        string cmdArgs = $"-NoProfile -NonInteractive -NoLogo -ExecutionPolicy Bypass -Command \"" +
                         $"(Get-ProvisioningPackage -AllInstalledPackages | " +
                         $"Where-Object {{ $_.PackagePath -like '*\\{EscapeLiteral(packageFileName)}' }} | " +
                         $"Select-Object -ExpandProperty PackageID) -join ''\"";

        // The filter matches any installed package whose path ends in a backslash plus this file
        // name. The -join '' concatenates all matching IDs with no separator, so the output is one
        // string, empty when nothing matches.
        var psResult = await packageInstaller.InstallPackageAsync(PowerShellExe, cmdArgs, CancellationToken.None);
        if (psResult.ExitCode != 0)
        {
            throw new InvalidOperationException(
                $"Get-ProvisioningPackage failed ({psResult.ExitCode}): {psResult.StandardOutput} - {psResult.StandardError}");
        }

        // Trimming removes the trailing newline. An empty result means no installed package
        // matched, and the caller then skips uninstalling.
        return psResult.StandardOutput.Trim();
    }

    /// <summary>Uninstalls the provisioning package with the given Id</summary>
    private async Task<bool> UninstallExistingPackage(Runbook runbook, string packageId, ILoggingContext logger)
    {
        logger.ReportInfo("Uninstalling the join package");
        var r = await packageInstaller.InstallPackageAsync(PowerShellExe,
            "-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command \"Uninstall-ProvisioningPackage -PackageId '" + EscapeLiteral(packageId) + "'\"",
            CancellationToken.None);

        // A failure is logged and reported as false rather than thrown.
        if (r.ExitCode != 0)
        {
            logger.ReportError("Failed to uninstall package. ExitCode={0}\r\n{1}\r\n{2}", r.ExitCode, r.StandardOutput, r.StandardError);
            return false;
        }

        return true;
    }

    /// <summary>
    ///     Validates that the package exists and that its information can be read
    /// </summary>
    private async Task<bool> ValidatePackage(string? packageName, ILoggingContext logger)
    {
        // Relative names resolve through the file store; the existence check avoids running
        // PowerShell on a missing file.
        var packageFileName = fileStore.GetFullPath(packageName);
        if (!File.Exists(packageFileName))
        {
            logger.ReportWarning("Provisioning package does not exist");
            return false;
        }

        //Output Provisioning Results
        var r = await packageInstaller.InstallPackageAsync(PowerShellExe,
            "-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command \"" +
            $"$ErrorActionPreference='Stop'; " +
            $"$package = Get-ProvisioningPackage -PackagePath '{EscapeLiteral(packageFileName)}'; " +
            $"if ($null -eq $package) {{ throw 'No package information returned.' }}; " +
            $"$package | ConvertTo-Json -Compress" +
            $"\"", CancellationToken.None);

        // Reading the file with Get-ProvisioningPackage is the validation. A nonzero exit means
        // the cmdlet failed or returned nothing, and both output streams are logged.
        if (r.ExitCode != 0)
        {
            logger.ReportWarning("Provisioning package validation failed: {0}\r\n{1}", r.StandardOutput, r.StandardError);
            return false;
        }

        logger.ReportInfo("Provisioning package validated: {0}", r.StandardOutput);
        return true;
    }

    private async Task<string?> Download(Runbook runbook, byte[]? packageFile, string? fileName, ILoggingContext logger)
    {
        if (packageFile == null || fileName == null)
        {
            logger.ReportWarning("No package was given.");
            return null;
        }

        // The comparison is case-sensitive, so join becomes join.ppkg but join.PPKG becomes
        // join.PPKG.ppkg.
        if (!fileName.EndsWith(".ppkg"))
        {
            fileName = $"{fileName}.ppkg";
        }

        var workingFolder = runbook.Id;
        var packagePath = $"{workingFolder}\\{fileName}";

        // An existing file at this path is left untouched and its path returned, so a rerun does
        // not rewrite the bytes.
        if (!fileStore.DoesFileExist(packagePath))
        {
            await fileStore.WriteAllBytesAsync(packagePath, packageFile);
        }

        return packagePath;
    }

    private void AllowAddPPKG(ILoggingContext logger)
    {
        const string providerKey = @"SOFTWARE\Microsoft\PolicyManager\current\device\Security";

        try
        {
            // The key is opened writable under HKLM. Lacking rights throws, and the catch below
            // turns that into a logged error instead of stopping the install.
            using var key = Registry.LocalMachine.OpenSubKey(providerKey, true);
            if (key == null)
            {
                return;
            }

            // A missing value casts to null and is left alone; only an explicit 0 is switched to
            // 1. A value of another type makes the cast throw, which the catch logs.
            if ((int?)(key.GetValue("allowAddProvisioningPackage")) == 0)
            {
                logger.ReportInfo("Allowing the addition of Provisioning Packages");
                key.SetValue("allowAddProvisioningPackage", 1, RegistryValueKind.DWord);
            }
        }
        catch (Exception exception)
        {
            logger.ReportError(exception, "Error allowing addition of Provisioning Packages");
        }
    }
}
