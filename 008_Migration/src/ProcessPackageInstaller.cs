using System.Diagnostics;

namespace Migration;

/// <summary>
/// Runs the program with its arguments, without a window, and returns its exit code and output.
/// </summary>
public class ProcessPackageInstaller : IPackageInstaller
{
    public async Task<PackageInstallResult> InstallPackageAsync(string fileName, string arguments, CancellationToken cancellationToken)
    {
        using var process = new Process
        {
            StartInfo = new ProcessStartInfo(fileName, arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            }
        };
        process.Start();
        var output = process.StandardOutput.ReadToEndAsync(cancellationToken);
        var error = process.StandardError.ReadToEndAsync(cancellationToken);
        await process.WaitForExitAsync(cancellationToken);
        return new PackageInstallResult(process.ExitCode, await output, await error);
    }
}
