/*
 * Backs up the AppX packages that each migrating user has installed and re-registers them later
 * under that user's new account, with a log file carrying results back. Backup is reached through
 * the sink's Emit. It lists each user's packages under the old SID and writes their install
 * locations as JSON, plus an empty log file, both named by runbook id and new SID, and gives the
 * new SID access to both. RestorePackagesAsync runs as the signed-in user and finds those files
 * through its own SID. It registers each package from its manifest, writes failures and a count to
 * the log, and then deletes the package file. ReadMigrationLog, reached through Subscribe, waits
 * for that deletion, forwards each log line as an event and deletes the log.
 */
using System.Collections.Concurrent;
using System.Security.Principal;
using System.Text.Json;
using WelbeRia.PowerSyncPro.Agents;
using Windows.Management.Deployment;

namespace Migration;

internal class AppXMigrator : IEventSink
{
    /// <summary>
    /// Supplies the old-to-new SID translations for the users in a runbook.
    /// </summary>
    private readonly IAccountProvider _directory;
    /// <summary>
    /// Store for the package and log files, addressed by the relative paths from
    /// getAppXPackagePaths.
    /// </summary>
    private readonly FileStore _fileSystem;
    /// <summary>
    /// Creates the reporting agents that ReadMigrationLog sends the restore log and failures to.
    /// </summary>
    private readonly IValueConverter _event;

    public AppXMigrator(IAccountProvider directory, FileStore fileSystem, IValueConverter eventLogger)
    {
        _directory = directory;
        _fileSystem = fileSystem;
        _event = eventLogger;
    }

    void IEventSink.Emit(Runbook runbook, ILoggingContext textWriter) => BackupPackages(runbook, textWriter);

    void IEventSink.Subscribe(string sid, string runbookId) => ReadMigrationLog(sid, runbookId);

    /// <summary>
    /// A failure for one user is reported and the loop moves on to the next user. The finally block
    /// clears the per-user scope even when the translation enumeration itself throws.
    /// </summary>
    public void BackupPackages(Runbook runbook, ILoggingContext textWriter)
    {
        textWriter.ReportInfo("Backing up AppX application information");

        try
        {
            var deploymentManager = new PackageManager();

            foreach (var loadedUser in _directory.BuildTranslations(runbook, textWriter))
            {
                // Users with no new SID are skipped, because the backup files are named and
                // permissioned by that SID.
                if (loadedUser.NewSid is null)
                {
                    continue;
                }

                try
                {
                    textWriter.SetScope(loadedUser.UserProfile.Sid);
                    var noOfApps = backupAppInformation(runbook, deploymentManager, loadedUser);

                    var tw = textWriter;
                    tw.ReportInfo($"Backed up {noOfApps} AppX applications for user {loadedUser.UserProfile.Sid}");
                }
                catch (Exception exception)
                {
                    textWriter.ReportError(exception, "Could not backup AppX applications for user " +
                                                      loadedUser.UserProfile?.Sid + ". Error: " + exception.Message);
                }
            }
        }
        finally
        {
            textWriter.SetScope(null);
        }
    }

    /// <summary>
    /// Packages are looked up under the old SID, but the files are named for the new SID.
    /// RestorePackagesAsync runs as the new user and finds them through its own SID. Only each
    /// package's install folder is kept, since restore re-registers the manifest in that folder.
    /// </summary>
    private int backupAppInformation(Runbook runbook, PackageManager deploymentManager, SidTranslationService.UserProfileToTranslate loadedUser)
    {
        var packageSummaries = new List<PackageInfo>();

        foreach (var package in deploymentManager.FindPackagesForUser(loadedUser.UserProfile.Sid))
        {
            packageSummaries.Add(new PackageInfo
            {
                Location = package.InstalledLocation.Path
            });
        }

        var (packageFilePath, logFilePath) = getAppXPackagePaths(runbook.Id.ToString(), loadedUser.NewSid);

        _fileSystem.WriteAllText(packageFilePath, JsonSerializer.Serialize(packageSummaries, JsonOptionsHolder.JsonOptions));
        // The empty log file marks a pending restore: RestorePackagesAsync does nothing without
        // it, and ReadMigrationLog only acts when it exists.
        _fileSystem.WriteAllText(logFilePath, string.Empty);

        _fileSystem.GiveWriteAccessToFile(packageFilePath, loadedUser.NewSid, true);
        _fileSystem.GiveWriteAccessToFile(logFilePath, loadedUser.NewSid, false);

        return packageSummaries.Count;
    }
    
    /// <summary>
    /// The package file is deleted only at the end of a restore, so polling it once a second holds
    /// back reading the log until the restore has written it. If the log file is absent, nothing is
    /// reported.
    /// </summary>
    public void ReadMigrationLog(string sid, string runbookId)
    {
        Guid? eventLogId = null;

        try
        {
            var (packageFilePath, localLogFilePath) = getAppXPackagePaths(runbookId, sid);

            if (_fileSystem.DoesFileExist(localLogFilePath))
            {
                while (_fileSystem.DoesFileExist(packageFilePath))
                {
                    Thread.Sleep(1000);
                }

                var textWriter = _event.CreateAgent(new Runbook
                {
                    Id = Guid.Parse(runbookId)
                }, null, "AppX Migration");
                textWriter.SetScope(sid);

                using (var reader = _fileSystem.GetReader(localLogFilePath))
                {
                    string? line;

                    while ((line = reader.ReadLine()) != null)
                    {
                        textWriter.ReportInfo(line);
                    }
                }

                _fileSystem.DeleteFile(localLogFilePath);
                // Blocks until the agent's session job finishes, so the forwarded lines are
                // handled before this method returns.
                textWriter.Session.RunJobAsync().Wait();
            }
        }
        catch (Exception e)
        {
            var tw = _event.CreateAgent(eventLogId, null, "AppX Migration");
            tw.ReportFailure(e, "Error reading the AppX Migration logs: " + e.Message);
        }
    }

    /// <summary>
    /// Both paths are relative: for runbook id R and SID S they are "R\appx\S" and "R\appx\S.log".
    /// </summary>
    private static (string, string) getAppXPackagePaths(string runbookId, string sid)
    {
        var packageFile = runbookId + "\\appx\\" + sid;
        return (packageFile, packageFile + ".log");
    }

    public static async Task RestorePackagesAsync(string runbookId)
    {
        var user = WindowsIdentity.GetCurrent().User;

        if (user == null)
        {
            return;
        }

        // Builds the absolute path under the runbook root and the migration agent's display-name
        // folder, then appends the same relative path that the backup used.
        var localFilePath = Path.Combine(RunbookFileStore.RootDirectory,
            EnumDisplay.ToDisplayName(AgentType.MigrationAgent),
            getAppXPackagePaths(runbookId, user.Value).Item1);
        var logFilePath = localFilePath + ".log";

        if (!System.IO.File.Exists(logFilePath))
        {
            return;
        }

        // Opening with append false empties the log, so it holds only this run's output.
        using var textWriter = new StreamWriter(logFilePath, false);

        if (!System.IO.File.Exists(localFilePath))
        {
            textWriter.WriteLine("The file to restore appx applications from does not exist. Expected to be at: \"" +
                                 localFilePath + "\"");
            return;
        }

        var packageSummaries =
            JsonSerializer.Deserialize<List<PackageInfo>>(System.IO.File.ReadAllText(localFilePath), JsonOptionsHolder.JsonOptions);
        var deploymentManager = new PackageManager();
        var appRestored = 0;
        var successAppCounter = new ConcurrentBag<string>();
        var failedAppCounter = new ConcurrentBag<string>();
        var newFailed = 0;
        var previousFailed = 0;

        // retry while the number of failures changes as there might be inter-dependent apps
        while (true)
        {
            previousFailed = newFailed;
            newFailed = 0;
            // The list is cleared each pass, so only the last pass's errors reach the log.
            failedAppCounter.Clear();

            await Parallel.ForEachAsync(packageSummaries.Where(p => !successAppCounter.Contains(p.Location)), async (package, cancellationToken) =>
            {
                var result = await registerPackage(deploymentManager, package, textWriter);

                if (result.WasSuccessful)
                {
                    successAppCounter.Add(package.Location);
                    // Interlocked is needed because the parallel bodies update the shared counters
                    // at the same time.
                    Interlocked.Increment(ref appRestored);
                }
                else
                {
                    Interlocked.Increment(ref newFailed);
                    failedAppCounter.Add(result.ErrorMessage);
                    return;
                }
            });

            if (newFailed <= 0 || newFailed == previousFailed)
            {
                break;
            }
        }
        
        // log the apps that could not be restored
        foreach (var failedApp in failedAppCounter)
        {
            textWriter.WriteLine(failedApp);
        }

        textWriter.WriteLine($"{appRestored} AppX applications restored");
        // Deleting the package file signals ReadMigrationLog that the log is ready to read.
        System.IO.File.Delete(localFilePath);
    }

    /// <summary>
    /// Registers an appx package
    /// </summary>
    /// <param name="deploymentManager">The deployment manager</param>
    /// <param name="package">The package to register</param>
    /// <param name="logWriter">The writer of the restore log</param>
    /// <returns>The result of the install and if it failed, the error message found in the deployment result</returns>
    private static async Task<AppXInstallResult> registerPackage(PackageManager deploymentManager,
        PackageInfo package, StreamWriter logWriter)
    {
        var manifestPath = Path.Combine(package.Location, "AppXManifest.xml");

        try
        {
            string? deploymentError = await registerManifest(deploymentManager, manifestPath);

            if (!string.IsNullOrEmpty(deploymentError))
            {
                // Line breaks become spaces so that each failure fills one log line, which
                // ReadMigrationLog forwards as one entry.
                var deploymentException = $"Failed to register the package [{manifestPath}]: " + deploymentError.ReplaceLineEndings().Replace(Environment.NewLine, " ");
                return new AppXInstallResult(false, deploymentException);
            }

            return new AppXInstallResult(true, null);
        }
        catch (Exception e)
        {
            var deploymentException = $"Failed to register the package [{manifestPath}]: " + e.Message.ReplaceLineEndings().Replace(Environment.NewLine, " ");
            return new AppXInstallResult(false, deploymentException);
        }
    }

    /// <summary>
    /// Registers the manifest of an appx package, giving up after 60 seconds
    /// </summary>
    /// <returns>The error text of the deployment, if any</returns>
    private static async Task<string?> registerManifest(PackageManager deploymentManager, string manifestPath)
    {
        using var cancellationTokenSource = new CancellationTokenSource();

        // The registration is raced against a 60-second delay. On timeout, a message is returned
        // without waiting for the registration to finish.
        var timeout = Task.Delay(TimeSpan.FromSeconds(60));

        // ForceApplicationShutdown lets registration go ahead when the package's app is running.
        var deploymentTask = deploymentManager.RegisterPackageAsync(new Uri(manifestPath),
            dependencyPackageUris: null,
            deploymentOptions: DeploymentOptions.ForceApplicationShutdown).AsTask(cancellationTokenSource.Token);

        var completedTask = await Task.WhenAny(deploymentTask, timeout);

        if (completedTask == timeout)
        {
            return $"Timeout: Register Package for {manifestPath} took too long.";
        }

        var deployment = await deploymentTask;
        // ErrorText is checked with IsNullOrEmpty by registerPackage, which treats an empty text
        // as success.
        return deployment.ErrorText;
    }

    /// <summary>
    /// The JSON shape of the backup file: one install folder per package.
    /// </summary>
    private class PackageInfo
    {
        public string Location { get; set; }
    }

    private record AppXInstallResult(bool WasSuccessful, string? ErrorMessage);
}
