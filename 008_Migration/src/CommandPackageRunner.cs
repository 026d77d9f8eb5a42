using System.IO.Compression;
using System.Security.Cryptography;
using WelbeRia.PowerSyncPro.Agents;

namespace Migration;

/// <summary>
/// Runs a command package of the startup or completion phase: the package (a zip, protected for this
/// machine) is opened, checked against its hash, unpacked, and its command file (cmdline.cmd) is run;
/// what it prints goes to the runbook log.
/// </summary>
internal class CommandPackageRunner(IBulkTokenDecryptor decryptor, FileStore storage, IPackageInstaller processRunner) : IHashComputer
{
    public void Compute(byte[] package, byte[] packageHash, ILoggingContext context)
    {
        var folder = storage.GetFullPath(Path.Combine("CommandPackages", Guid.NewGuid().ToString("N")));
        try
        {
            var packageFile = decryptor.Unprotect(package);
            if (packageHash == null || !SHA256.HashData(packageFile).SequenceEqual(packageHash))
            {
                context.ReportError("The command package does not match its hash and is not run");
                return;
            }

            using (var archive = new ZipArchive(new MemoryStream(packageFile)))
            {
                archive.ExtractToDirectory(folder);
            }

            var commandFile = Path.Combine(folder, CommandPackageConstants.CommandLineFileToRun);
            context.ReportInfo("Running the command package");
            var result = processRunner.InstallPackageAsync("cmd.exe", $"/C \"{commandFile}\"", CancellationToken.None).GetAwaiter().GetResult();
            if (!string.IsNullOrWhiteSpace(result.StandardOutput))
            {
                context.ReportInfo(result.StandardOutput);
            }
            if (result.ExitCode != 0)
            {
                context.ReportError("The command package ended with exit code {0}: {1}", result.ExitCode, result.StandardError);
            }
        }
        catch (Exception ex)
        {
            context.LogError(ex, "Could not run the command package");
        }
        finally
        {
            FileSystemHelpers.TryDeleteDirectory(folder);
        }
    }
}
