/*
 * Reverts folder redirection: any user folder whose current location starts with one of a given
 * list of path prefixes is pointed back to its default location under the user profile, and its
 * content can be moved along with it. ResolveDependenciesAsync writes the prefixes to a stored
 * file and runs a process in the user's session with a -revert-folder-redirection command line. It
 * then reads that process's output for lines starting with ERROR and !REBOOT, the same markers
 * RedirectKnownFolders and TrySetKnownFolderPath write. ReportResolutionError instead edits the
 * user's Shell Folders registry values directly under HKEY_USERS. All paths share the static
 * folder tables.
 */
using Microsoft.Win32;

namespace Migration;

internal class FolderRedirector : IPackageResolver
{
    internal static string? StatusMessage;

    private const uint KnownFolderDontVerify = 0x4000;
    /// <summary>
    /// Both attributes are skipped when MoveDirectoryContent enumerates, so entries carrying either
    /// flag are neither recreated nor moved.
    /// </summary>
    private const System.IO.FileAttributes FileAttributeUnpinned = (System.IO.FileAttributes)0x100000;
    private const System.IO.FileAttributes FileAttributeRecallOnDataAccess = (System.IO.FileAttributes)0x400000;

    /// <summary>
    /// Order here is the order RedirectKnownFolders processes folders; the ODFB entries share
    /// default paths with the standard ones, so redirected ODFB folders are sent back to the same
    /// profile folders.
    /// </summary>
    private static readonly KnownFolder[] defaultFolders =
    [
        new("3DObjects", "31C0DD25-9439-4F12-BF41-7FF4EDA38722", "%userprofile%\\3D Objects"),
        new("Contacts", "56784854-C6CB-462b-8169-88E350ACB882", "%userprofile%\\Contacts"),
        new("Desktop", "B4BFCC3A-DB2C-424C-B029-7FE99A87C641", "%userprofile%\\Desktop"),
        new("Documents", "FDD39AD0-238F-46AF-ADB4-6C85480369C7", "%userprofile%\\Documents"),
        new("Downloads", "374DE290-123F-4565-9164-39C4925E467B", "%userprofile%\\Downloads"),
        new("Favorites", "1777F761-68AD-4D8A-87BD-30B759FA33DD", "%userprofile%\\Favorites"),
        new("Links", "bfb9d5e0-c6a9-404c-b2b2-ae6db6af4968", "%userprofile%\\Links"),
        new("Music", "4BD8D571-6D19-48D3-BE97-422220080E43", "%userprofile%\\Music"),
        new("Pictures", "33E28130-4E1E-4676-835A-98395C3BC3BB", "%userprofile%\\Pictures"),
        new("SavedGames", "4C5C32FF-BB9D-43b0-B5B4-2D72E54EAAA4", "%userprofile%\\Saved Games"),
        new("SavedSearches", "7d1d3a04-debb-4115-95cf-2f29da2920da", "%userprofile%\\Searches"),
        new("Videos", "18989B1D-99B5-455B-841C-AB7C74E4DDFC", "%userprofile%\\Videos"),

        new("ODFBPictures", "0DDD015D-B06C-45D5-8C4C-F59713854639", "%userprofile%\\Pictures"),
        new("ODFBDownloads", "7D83EE9B-2244-4E70-B1F5-5393042AF1E4", "%userprofile%\\Downloads"),
        new("ODFBDocuments", "F42EE2D3-909F-4907-8871-4C22FC0BF756", "%userprofile%\\Documents"),
        new("ODFBVideos", "35286A68-3C57-41A1-BBB1-0EAE73D76C95", "%userprofile%\\Videos"),
        new("ODFBMusic", "A0C69A99-21C8-4671-8703-7934162FCF1D", "%userprofile%\\Music"),

        new("ODFBDesktop", "754AC886-DF64-4CBA-86B5-F7FBF4FBCEF5", "%userprofile%\\Desktop"),
    ];

    /// <summary>
    /// Entries built with two arguments use Name as the registry value name (for example
    /// "Personal"); the others use the GUID string, and Path is written unexpanded as the User
    /// Shell Folders value.
    /// </summary>
    private static readonly ShellFolderEntry[] defaultRegistryFolders =
    [
        new("Desktop", "%USERPROFILE%\\Desktop"),
        new("My Pictures", "%USERPROFILE%\\Pictures"),
        new("Personal", "%USERPROFILE%\\Documents"),
        new("Favorites", "%USERPROFILE%\\Favorites"),
        new("My Music", "%USERPROFILE%\\Music"),
        new("My Video", "%USERPROFILE%\\Videos"),
        new("Downloads", "%USERPROFILE%\\Downloads", "{374DE290-123F-4565-9164-39C4925E467B}"),
        new("3DObjects", "%userprofile%\\3D Objects", "{31C0DD25-9439-4F12-BF41-7FF4EDA38722}"),
        new("Contacts", "%USERPROFILE%\\Contacts", "{56784854-C6CB-462b-8169-88E350ACB882}"),
        new("Links", "%USERPROFILE%\\Links", "{bfb9d5e0-c6a9-404c-b2b2-ae6db6af4968}"),
        new("SavedGames", "%USERPROFILE%\\Saved Games", "{4C5C32FF-BB9D-43b0-B5B4-2D72E54EAAA4}"),
        new("SavedSearches", "%USERPROFILE%\\Searches", "{7d1d3a04-debb-4115-95cf-2f29da2920da}")
    ];

    /// <summary>
    /// Path is null for all of these because HandleODRedirection only deletes their values and
    /// never reads Path.
    /// </summary>
    private static readonly ShellFolderEntry[] defaultODRegistryFolders =
    [
        new("ODFBPictures", null, "{0DDD015D-B06C-45D5-8C4C-F59713854639}"),
        new("ODFBVideos", null, "{35286A68-3C57-41A1-BBB1-0EAE73D76C95}"),
        new("ODFBMusic", null, "{A0C69A99-21C8-4671-8703-7934162FCF1D}"),
        new("ODFBDownloads", null, "{7D83EE9B-2244-4E70-B1F5-5393042AF1E4}"),
        new("ODFBDocuments", null, "{F42EE2D3-909F-4907-8871-4C22FC0BF756}"),
        new("ODFBScreenshots", null, "{B7BEDE81-DF94-4682-A7D8-57A52620B86F}"),
        new("ODFBCameraRoll", null, "{AB5FB87B-7CE2-4F83-915D-550846C9537B}"),
        new("ODFBSavedPictures", null, "{3B193882-D3AD-4EAB-965A-69829D1FB59F}"),
        new("ODFBDesktop", null, "{754AC886-DF64-4CBA-86B5-F7FBF4FBCEF5}"),
    ];

    private struct KnownFolder(string name, string folderId, string path)
    {
        public string Name = name;
        /// <summary>
        /// Guid.Parse runs while the static table is initialized, so a malformed string here would
        /// make the class fail to initialize.
        /// </summary>
        public Guid FolderId = Guid.Parse(folderId);
        public string Path = path; // This is the default value, not a config option
    }

    private struct ShellFolderEntry
    {
        public string Name;
        public string? Path;
        public string RegistryValueName;

        /// <summary>
        /// The registry value name defaults to the display name.
        /// </summary>
        public ShellFolderEntry(string name, string? path)
        {
            Name = name;
            Path = path;
            RegistryValueName = name;
        }

        public ShellFolderEntry(string name, string? path, string registryValueName)
        {
            Name = name;
            Path = path;
            RegistryValueName = registryValueName;
        }
    }

    /// <summary>
    /// Returns Success false when the callback fired or any output line began with ERROR, and
    /// Reboot true when any line began with !REBOOT.
    /// </summary>
    public async Task<(bool Success, bool Reboot)> ResolveDependenciesAsync(
    IProcessManager sessionManager, UserSession userDetails,
    List<string> paths, bool moveFile, ILoggingContext logger, FileStore storage, CancellationToken stoppingToken)
    {
        var reboot = false;

        // The file is keyed by the user's SID, so each user gets a separate pending list.
        var path = "PendingFolderRedirections\\" + userDetails.UserSid.ToString();

        storage.WriteAllLines(path, paths.ToArray());
        // The process runs in the user's session, so the user needs read access to the list it is
        // given.
        storage.GiveReadAccessToFile(path, userDetails.UserSid.ToString());
        var error = false;
        // /move is appended only when moveFile is set. Whenever the callback fires, the run counts
        // as failed and its output is not parsed.
        var serviceResult = await sessionManager.ListFilesAsync($"-revert-folder-redirection /paths:{path} {(moveFile ? "/move" : string.Empty)}", userDetails.SessionId, processExit =>
        {
            error = true;
            logger.LogError(processExit, "Error running as user {0}", userDetails.UserSid.ToString());
        }, stoppingToken);

        if (!error)
        {
            foreach (var line in serviceResult)
            {
                // Once set, error stays true, so the ERROR line and every later line go to
                // ReportError; for output "A", "ERROR: x", "B", A is info while the other two are
                // errors.
                if (line.StartsWith("ERROR"))
                {
                    error = true;
                }

                // Reboot markers are consumed here and never logged.
                if (line.StartsWith("!REBOOT"))
                {
                    reboot = true;
                    continue;
                }

                if (error)
                {
                    logger.ReportError(line);
                }
                else
                {
                    logger.ReportInfo(line);
                }
            }
        }

        // On failure the pending file is kept.
        if (!error)
        {
            storage.DeleteFile(path);
            storage.DeleteFile(path);
        }

        var result = error == false;
        return (result, reboot);
    }

    internal static void RedirectKnownFolders(List<string> paths, bool moveFiles, StreamWriter sw)
    {
        foreach (var folder in defaultFolders)
        {
            string? currentPath = null;
            var matches = false;
            try
            {
                // The don't-verify flag returns the stored path even if that location is
                // unreachable.
                currentPath = NativeDevice.GetKnownFolderPath(folder.FolderId, KnownFolderDontVerify, 0);
                matches = paths.Any(p => currentPath!.StartsWith(p, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
            }

            try
            {
                if (matches)
                {
                    // Variables expand in the running process's environment, so %userprofile% is
                    // that process's profile.
                    var defaultPath = Environment.ExpandEnvironmentVariables(folder.Path);
                    if (!Directory.Exists(defaultPath))
                    {
                        Directory.CreateDirectory(defaultPath);
                    }

                    // On failure an ERROR line has already been written; the move and the change
                    // message are skipped.
                    if (!TrySetKnownFolderPath(folder.FolderId, folder.Name, defaultPath, sw))
                    {
                        continue;
                    }

                    // The path is read again after the change, so the move compares against the
                    // location the shell now reports.
                    var newPath = NativeDevice.GetKnownFolderPath(folder.FolderId, 0, 0);
                    if (moveFiles && currentPath != null && currentPath != newPath)
                    {
                        // A partial move writes !REBOOT, which ResolveDependenciesAsync turns into
                        // Reboot true; the change message is still written.
                        if (!MoveDirectoryContent(currentPath, newPath))
                        {
                            sw.WriteLine("!REBOOT");
                        }
                    }

                    sw.WriteLine($"Changed the folder for {folder.Name} from '{currentPath}' to '{newPath}'");
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Logs which key failed to open and returns false if either is null.
    /// </summary>
    private static bool ValidateOpenedKeys(RegistryKey? userShellKey, RegistryKey? shellKey, ILoggingContext logger)
    {
        if (userShellKey == null)
        {
            logger.LogError("Could not open User Shell Folders for user");
            return false;
        }

        if (shellKey == null)
        {
            logger.LogError("Could not open Shell Folders for user");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Works on the registry of the user given by sid, without running anything in their session,
    /// and leaves the pending file in storage. Standard folders are handled before the ODFB
    /// overrides.
    /// </summary>
    public void ReportResolutionError(List<string> paths, FileStore storage, UserProfile state, string sid, ILoggingContext logger)
    {
        var path = "PendingFolderRedirections\\" + sid;
        storage.WriteAllLines(path, paths.ToArray());

        // OpenSubKey yields null when the key is absent, for example when the user's hive is not
        // loaded; ValidateOpenedKeys then logs and stops.
        using var userShellKey = Registry.Users.OpenSubKey(sid + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\User Shell Folders", true);
        using (var shellKey = Registry.Users.OpenSubKey(sid + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders", true))
        {
            if (!ValidateOpenedKeys(userShellKey, shellKey, logger)) { return; }

            HandleFolderRedirection(userShellKey!, shellKey!, paths, state, logger);
            HandleODRedirection(userShellKey!, shellKey!, paths, state, logger);
        }
    }

    private static void HandleFolderRedirection(RegistryKey userShellKey, RegistryKey shellKey, List<string> paths, UserProfile state, ILoggingContext logger)
    {
        foreach (var folder in defaultRegistryFolders)
        {
            var currentValue = userShellKey.GetValue(folder.RegistryValueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
            var shellFolderValue = shellKey.GetValue(folder.RegistryValueName) as string;

            if (shellFolderValue == null)
            {
                if (currentValue != null)
                {
                    shellFolderValue = currentValue.Replace("%USERPROFILE%", state.ProfileImagePath);
                }
            }

            if (!string.IsNullOrWhiteSpace(shellFolderValue))
            {
                if (paths.Any(p => shellFolderValue.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
                {
                    var defaultNewFolderLocation = folder.Path!.Replace("%USERPROFILE%", state.ProfileImagePath);
                    logger.ReportInfo($"User Shell Folder for {folder.Name} is {currentValue}, Shell Folder is {shellFolderValue}");
                    // A folder already set to its default value is left alone.
                    if (!folder.Path.Equals(currentValue, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!Directory.Exists(defaultNewFolderLocation))
                        {
                            Directory.CreateDirectory(defaultNewFolderLocation);
                        }

                        // The unexpanded form goes to User Shell Folders as ExpandString and the
                        // expanded form to Shell Folders. Content is moved afterwards, and a
                        // failed move is not reported.
                        userShellKey.SetValue(folder.RegistryValueName, folder.Path, RegistryValueKind.ExpandString);
                        shellKey.SetValue(folder.RegistryValueName, defaultNewFolderLocation, RegistryValueKind.String);
                        MoveDirectoryContent(shellFolderValue, defaultNewFolderLocation);
                        logger.ReportInfo($"Changed the folder for {folder.Name} from {currentValue} to {folder.Path}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Matching uses the same derivation as HandleFolderRedirection. A match deletes the override
    /// from both keys without moving content; DeleteValue with false ignores values that are
    /// already absent.
    /// </summary>
    private static void HandleODRedirection(RegistryKey userShellKey, RegistryKey shellKey, List<string> paths, UserProfile state, ILoggingContext logger)
    {
        foreach (var folder in defaultODRegistryFolders)
        {
            var currentValue = userShellKey.GetValue(folder.RegistryValueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
            var shellFolderValue = shellKey.GetValue(folder.RegistryValueName) as string;

            if (shellFolderValue == null && currentValue != null)
            {
                shellFolderValue = currentValue.Replace("%USERPROFILE%", state.ProfileImagePath);
            }

            if (!string.IsNullOrWhiteSpace(shellFolderValue) && paths.Any(p => shellFolderValue.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
            {
                logger.ReportInfo("Removing OneDrive overload for " + folder.Name);
                userShellKey.DeleteValue(folder.RegistryValueName, false);
                shellKey.DeleteValue(folder.RegistryValueName, false);
            }
        }
    }

    /// <summary>
    /// A missing origin counts as success because there is nothing to move. Directories are
    /// recreated first so every file's parent exists, then files are moved. Origin directories are
    /// left in place and a false return means at least one file failed.
    /// </summary>
    private static bool MoveDirectoryContent(string originDirectory, string destinationDirectory)
    {
        if (!Directory.Exists(originDirectory))
        {
            return true;
        }

        var anyFailed = false;

        // Create destination paths
        var dirPathsOptions = new EnumerationOptions
        {
            AttributesToSkip = FileAttributeUnpinned | FileAttributeRecallOnDataAccess,
            IgnoreInaccessible = true,
            RecurseSubdirectories = true
        };

        // IgnoreInaccessible skips directories that cannot be read instead of throwing
        // mid-enumeration.
        var dirPaths = Directory.EnumerateDirectories(originDirectory, "*", dirPathsOptions);
        foreach (var dirPath in dirPaths)
        {
            try
            {
                _ = Directory.CreateDirectory(
                    dirPath.Replace(originDirectory, destinationDirectory));
            }
            catch (Exception)
            {

            }
        }

        // Move files
        var filePathsOptions = new EnumerationOptions
        {
            AttributesToSkip = FileAttributeUnpinned | FileAttributeRecallOnDataAccess,
            IgnoreInaccessible = true,
            RecurseSubdirectories = true
        };
        var filePaths = Directory.EnumerateFiles(originDirectory, "*", filePathsOptions);
        foreach (var filePath in filePaths)
        {
            // The result is accumulated, so one failure does not stop the remaining files from
            // being tried.
            anyFailed |= !FileSystemHelpers.MoveFile(filePath, filePath.Replace(originDirectory, destinationDirectory));
        }

        return !anyFailed;
    }

    private static bool TrySetKnownFolderPath(Guid id, string name, string path, StreamWriter sw)
    {
        // Flags 0 with a null token set the folder for the current user; any nonzero result is
        // treated as failure.
        var result = NativeDevice.SHSetKnownFolderPath(ref id, 0, IntPtr.Zero, path);
        if (result != 0)
        {
            // The line starts with ERROR so that ResolveDependenciesAsync recognizes it in the
            // process output.
            sw.WriteLine($"ERROR: Could not set known folder path for {name}, error code: {result}");
            return false;
        }
        return true;
    }
}
