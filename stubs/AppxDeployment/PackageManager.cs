// Stand-in for the Windows app-package API (Windows.Management.Deployment, WinRT; usable only from a
// Windows-specific target). Only the members the Migration Agent (008 AppXMigrator) calls. There are no
// app packages here: a user has none, and registering one fails with an error text.
using Windows.Storage;

namespace Windows.Management.Deployment
{
    [Flags]
    public enum DeploymentOptions : uint
    {
        None = 0,
        ForceApplicationShutdown = 0x1
    }

    public class DeploymentResult(string errorText)
    {
        public string ErrorText { get; } = errorText;
    }

    public class DeploymentOperation(Task<DeploymentResult> task)
    {
        public Task<DeploymentResult> AsTask(CancellationToken cancellationToken) => task.WaitAsync(cancellationToken);
    }

    public class Package(string installedLocation)
    {
        public StorageFolder InstalledLocation { get; } = new StorageFolder(installedLocation);
    }

    public class PackageManager
    {
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId) => [];

        public DeploymentOperation RegisterPackageAsync(Uri manifestUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions)
            => new(Task.FromResult(new DeploymentResult($"App packages are not supported on this system ({manifestUri.LocalPath})")));
    }
}

namespace Windows.Storage
{
    public class StorageFolder(string path)
    {
        public string Path { get; } = path;
    }
}
