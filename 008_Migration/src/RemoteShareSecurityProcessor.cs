/*
 * Rewrites the owner, primary group, explicit access rules and explicit audit rules of files and
 * folders, so that each source SID is swapped for the SID the translation tracker resolves for it.
 * It works either on remote shares reached with decrypted credentials or on every ready fixed
 * local drive. Both entry points first store the logger, translation tracker, ignore tracker and
 * phase into shared properties that every later method reads, so those must be set before any
 * traversal starts. ProcessTransactionFolder walks each tree depth first: it handles subfolders,
 * then the folder's files in parallel, then the folder itself. Access denied errors are retried
 * after read-only attributes are cleared for a while, and in the SID gathering phase every SID is
 * still passed to Resolve but nothing is written back.
 */
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

using Microsoft.Extensions.Logging;

namespace Migration;

/// <summary>
/// This class handles the migration of security owner and ACLs on the remote file shares
/// </summary>
internal class RemoteShareSecurityProcessor(
    IBulkTokenDecryptor encryption
    ) : IPackageSigner, IEventPublisher
{
    #region Public Methods
    /// <summary>
    /// Migrates owners and access rules for files and folders on the remote file shares
    /// </summary>
    public void ProcessRemoteFileShares(bool isSidGatheringPhase,
                                   MigrationMode saveTranslationType,
                                   string sidDomainAccounts,
                                   byte[] encryptedFileSharePassword,
                                   string remoteFileShares,
                                   ILoggingContext logger,
                                   IDocumentRepository translationTracker,
                                   IRunbookStore ignoreTracker)
    {
        // The whole run is wrapped so that any unexpected failure is logged with the phase suffix
        // instead of propagating to the caller.
        try
        {
            // These properties are shared state read by every later method, so they are assigned
            // before anything else; a later call to either entry point overwrites them.
            Logger = logger;
            ObjectIdentityTranslationTracker = translationTracker;
            AreasToIgnoreTracker = ignoreTracker;
            IsSidGatheringPhase = isSidGatheringPhase;
            // Phase is appended to info and error messages so the SID gathering pass can be told
            // apart from the applying pass in the log.
            Phase = isSidGatheringPhase ? " (SID Gathering Phase)" : "";

            Logger?.ReportInfo("Processing Remote File Shares" + Phase);

            // An empty or whitespace list yields no folders, but decryption and credential
            // creation below still run before the loop finds nothing to do.
            List<string> remoteFoldersToWorkWith = ParseSharePaths(remoteFileShares);

            // A decryption failure has already been logged inside DecryptString; returning here
            // means no share is touched at all.
            if (!DecryptString(encryptedFileSharePassword, out var decryptedPassword))
            {
                return;
            }

            // The account string is passed as the credential's user name; a failure is logged
            // inside and stops the run before any share is connected.
            if (!CreateNetworkCredentials(sidDomainAccounts, decryptedPassword, out var networkCredential))
            {
                return;
            }

            // Each share is handled on its own, and errors inside one are caught in
            // ProcessRemoteFileShare so the next share still runs.
            foreach (var folderToProcess in remoteFoldersToWorkWith)
            {
                ProcessRemoteFileShare(saveTranslationType, folderToProcess, networkCredential);
            }
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Unexpected error processing remote file shares" + Phase);
        }
    }

    /// <summary>
    /// Explicit interface implementation that forwards every argument unchanged to
    /// ProcessRemoteFileShares.
    /// </summary>
    void IPackageSigner.SignPackage(bool isSidGatheringPhase,
                                    MigrationMode saveTranslationType,
                                    string sidDomainAccounts,
                                    byte[] encryptedFileSharePassword,
                                    string remoteFileShares,
                                    ILoggingContext logger,
                                    IDocumentRepository translationTracker,
                                    IRunbookStore ignoreTracker)
    {
        ProcessRemoteFileShares(isSidGatheringPhase, saveTranslationType, sidDomainAccounts, encryptedFileSharePassword, remoteFileShares, logger, translationTracker, ignoreTracker);
    }

    /// <summary>
    /// Migrates owners and access rules for files and folders on the local fixed drives, the same way as on the remote shares
    /// </summary>
    void IEventPublisher.Publish(MigrationMode saveTranslationType, bool profilesMigrated, ILoggingContext logger, IDocumentRepository translationTracker, IRunbookStore ignoreTracker)
    {
        // Same shared state as the remote entry point, except that IsSidGatheringPhase is not
        // assigned here, so it keeps whatever the last remote run set, or false if there was none.
        Logger = logger;
        ObjectIdentityTranslationTracker = translationTracker;
        AreasToIgnoreTracker = ignoreTracker;
        Phase = "";
        // The ACL, attribute and drive calls used below are Windows specific, so other platforms
        // stop here with an error.
        if (!OperatingSystem.IsWindows())
        {
            Logger?.LogError("File system permissions can only be migrated on Windows");
            return;
        }

        // Only fixed drives that report ready are walked; removable, network and not-ready drives
        // are skipped.
        foreach (var drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady))
        {
            Logger?.ReportInfo("Processing drive [{0}]", drive.Name);
            // For local drives, new rules are added for every mode except DoNotUpdate, while old
            // rules are removed and owner and group are changed only for AddAndRemove.
            ProcessTransactionFolder(drive.RootDirectory, saveTranslationType != MigrationMode.DoNotUpdate, saveTranslationType == MigrationMode.AddAndRemove);
        }
    }
    #endregion

    #region Private Fields
    /// <summary>
    /// Set by each entry point and read by every helper, including the debug logging methods.
    /// </summary>
    private ILoggingContext Logger { get; set; }

    /// <summary>
    /// Maps a source SID string to its translated SID string; the Migrate methods treat a null
    /// result as having no translation.
    /// </summary>
    private IDocumentRepository ObjectIdentityTranslationTracker { get; set; }

    /// <summary>
    /// Answers whether a full path is excluded; it is checked for share roots, folders and files.
    /// </summary>
    private IRunbookStore AreasToIgnoreTracker { get; set; }

    /// <summary>
    /// Suffix appended to messages; it holds "N/A" only until an entry point assigns it.
    /// </summary>
    private string Phase { get; set; } = "N/A";

    /// <summary>
    /// When true, each SID found is passed to Resolve, but no rule, owner or group is changed and
    /// no security descriptor is written.
    /// </summary>
    private bool IsSidGatheringPhase { get; set; }

    /// <summary>
    /// Serialises logging done from the Parallel.ForEach worker threads in
    /// ProcessTransactionFolder.
    /// </summary>
    private readonly object LogLock = new();

    /// <summary>
    /// Returns before any parameter is evaluated when debug is off, so lambdas such as the
    /// FormatSid callbacks never run in that case.
    /// </summary>
    private void LogDebug(string message, params object[] parameters)
    {
        if (!Logger.IsEnabled(LogLevel.Debug))
        {
            return;
        }

        // Locked variant for code that can run on the parallel file loop's worker threads.
        lock (LogLock)
        {
            LogDebugInternal(null, message, parameters);
        }
    }

    private void LogDebug(Exception? ex, string message, params object[] parameters)
    {
        if (!Logger.IsEnabled(LogLevel.Debug))
        {
            return;
        }

        lock (LogLock)
        {
            LogDebugInternal(ex, message, parameters);
        }
    }

    /// <summary>
    /// Unlocked variants are used by folder-level code, which runs on the recursing thread only
    /// before or after a folder's Parallel.ForEach, never during it.
    /// </summary>
    private void LogDebugUnlocked(string message, params object[] parameters)
    {
        if (!Logger.IsEnabled(LogLevel.Debug))
        {
            return;
        }

        LogDebugInternal(null, message, parameters);
    }

    private void LogDebugUnlocked(Exception? ex, string message, params object[] parameters)
    {
        if (!Logger.IsEnabled(LogLevel.Debug))
        {
            return;
        }

        LogDebugInternal(ex, message, parameters);
    }

    /// <summary>
    /// Every parameter that is a Func&lt;object&gt; is invoked now, so costly values such as
    /// account names are computed only when a message is written. A callback that throws is
    /// replaced by the text RESOLVE_ERR, so one bad value does not lose the whole message.
    /// </summary>
    private void LogDebugInternal(Exception? ex, string message, params object[] parameters)
    {
        object[] callbackFunctions = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            try
            {
                Func<object>? parameterAction = parameters[i] as Func<object>;
                if (parameterAction != null)
                {
                    callbackFunctions[i] = parameterAction();
                }
                else
                {
                    callbackFunctions[i] = parameters[i];
                }
            }
            catch
            {
                callbackFunctions[i] = "RESOLVE_ERR";
            }
        }

        // With an exception the message is written as an error carrying that exception; otherwise
        // it goes out through ReportInfo.
        if(ex != null)
        {
            Logger.LogError(ex, message, callbackFunctions);
        }
        else
        {
            Logger.ReportInfo(message, callbackFunctions);
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// The using declaration disposes the connection when the method returns, which cancels the
    /// share connection after the tree walk.
    /// </summary>
    private void ProcessRemoteFileShare(MigrationMode saveTranslationType, string remoteFileShareFolder, NetworkCredential networkCredential)
    {
        Logger?.ReportInfo("Processing Remote File Share [{0}]", remoteFileShareFolder);

        using var connection = ConnectToRemoteShare(remoteFileShareFolder, networkCredential);
        // A connection failure has already been logged in ConnectToRemoteShare, so this share is
        // skipped.
        if (connection == null)
        {
            return;
        }

        try
        {
            DirectoryInfo siteFolder = new(remoteFileShareFolder);
            // For remote shares the creation flag is true for every mode except OnlyAdd, and the
            // removal, owner and group flag is true only for AddAndRemove.
            ProcessTransactionFolder(siteFolder, saveTranslationType != MigrationMode.OnlyAdd, saveTranslationType == MigrationMode.AddAndRemove);
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Unexpected error processing remote file share [{0}]", remoteFileShareFolder);
            return;
        }
    }

    /// <summary>
    /// For example, the text "\\srv\b\r\n\\SRV\B\n\\srv\a" splits into three entries and loses the
    /// \r. Only "\\srv\b" of the two case variants is kept, the result sorts to "\\srv\a" then
    /// "\\srv\b", and any path the ignore tracker lists is dropped.
    /// </summary>
    public List<string> ParseSharePaths(string? a_pwzRemoteFileShares)
    {
        if(string.IsNullOrWhiteSpace(a_pwzRemoteFileShares))
        {
            return [];
        }

        // Distinct runs before OrderBy, so the first spelling of a path in the input is the one
        // that survives.
        List<string> folders = a_pwzRemoteFileShares
                              .Split('\n')
                              .Select(s => s.Replace("\r", string.Empty))
                              .Select(Environment.ExpandEnvironmentVariables)
                              .Distinct(StringComparer.OrdinalIgnoreCase)
                              .OrderBy(se => se, StringComparer.OrdinalIgnoreCase)
                              .Where(CheckFileToBeProcessed)
                              .ToList();
        return folders;
    }

    /// <summary>
    /// Returns null instead of throwing, so the caller can skip one unreachable share and go on.
    /// </summary>
    private NetworkShareConnection? ConnectToRemoteShare(string folderToWorkWith, NetworkCredential creds)
    {
        try
        {
            return new NetworkShareConnection(folderToWorkWith, creds);
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Unexpected error connecting to as remote share {0}", folderToWorkWith);
            return null;
        }
    }

    /// <summary>
    /// The two-argument NetworkCredential constructor leaves Domain empty, so the whole account
    /// string, including any domain prefix, becomes the user name later given to
    /// WNetAddConnection2.
    /// </summary>
    private bool CreateNetworkCredentials(string? dbDomainAccounts, string? dbFileSharePassword, out NetworkCredential? creds)
    {
        creds = null;
        try
        {
            creds = new NetworkCredential(dbDomainAccounts, dbFileSharePassword);
            return true;
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Unexpected error creating a network credential");
            return false;
        }
    }

    /// <summary>
    /// The injected decryptor's Unprotect result is read as UTF-8 text; any exception is logged and
    /// reported as false, with the out value left null.
    /// </summary>
    private bool DecryptString(byte[]? a_blobEncryptedPassword, out string? a_pwzDecryptedString)
    {
        a_pwzDecryptedString = null;
        try
        {
            a_pwzDecryptedString = Encoding.UTF8.GetString(encryption.Unprotect(a_blobEncryptedPassword));
            return true;
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Unexpected error reading a password");
            return false;
        }
    }

    /// <summary>
    /// Post-order walk: every subfolder is finished, then the folder's files run in parallel, then
    /// the folder's own descriptor is migrated. Only one folder's files run at a time, and
    /// recursion itself is sequential.
    /// </summary>
    private void ProcessTransactionFolder(DirectoryInfo folder, bool processOwnerStuff, bool processAceMigration)
    {
        // An ignored folder skips its whole subtree, not only its own descriptor.
        if (AreasToIgnoreTracker.Exists(folder.FullName))
        {
            LogDebugUnlocked("Ignoring folder: [{0}]", folder.FullName);
            return;
        }

        LogDebugUnlocked("Processing folder: [{0}]", folder.FullName);
        // This list is filled only when the folder's own descriptor hits access denied and the
        // read-only route clears file attributes.
        List<string> filesWithReadOnlyToBeReversed = [];
        try
        {
            // IgnoreInaccessible drops entries that cannot be opened instead of failing.
            // AttributesToSkip None includes hidden and system items, which the default options
            // would skip.
            var subFolders = folder.EnumerateDirectories("*", new EnumerationOptions { IgnoreInaccessible = true, RecurseSubdirectories = false, AttributesToSkip = FileAttributes.None });
            foreach (var subFolder in subFolders)
            {
                ProcessTransactionFolder(subFolder, processOwnerStuff, processAceMigration);
            }
            
            var files = folder.GetFiles("*", new EnumerationOptions{ RecurseSubdirectories = false, IgnoreInaccessible = true, AttributesToSkip = FileAttributes.None});
            // Parallel.ForEach returns only after every file is done, so the folder-level work
            // below never overlaps it.
            Parallel.ForEach(files, (SiteFile) =>
            {
                try
                {
                    if (AreasToIgnoreTracker.Exists(SiteFile.FullName))
                    {
                        LogDebug("Ignoring file: [{0}]", SiteFile.FullName);
                        return;
                    }

                    LogDebug("Processing file: [{0}]", SiteFile.FullName); 
                    ReplaceOwnerAndOrAccessRules(SiteFile, sidToReplace: null, processOwnerStuff, processAceMigration);
                    LogDebug("Processed file: [{0}]", SiteFile.FullName); 
                }
                catch (Exception ex)
                {
                    // Taken under the same lock as LogDebug, so all logging from worker threads is
                    // serialised.
                    lock (LogLock)
                    {
                        Logger?.LogError(ex, "Failed to process file {0}", SiteFile.FullName);
                    }
                }
            });

            try
            {
                // The folder's own security is handled last, after all of its children.
                filesWithReadOnlyToBeReversed = ReplaceOwnerAndOrAccessRules(folder, sidToReplace: null, processOwnerStuff, processAceMigration);
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, "Failed to apply access controls to folder {0}" + Phase, folder.FullName);
            }
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Unexpected error processing folder {0}", folder.FullName);
        }

        // this was in here on purpose instead of in each folder's finally block. There were a lot of exceptions happening in parallel
        // and would lead to the reversal failed errors sometimes
        foreach (var fileToReverse in filesWithReadOnlyToBeReversed)
        {
            // Each restore is independent; a failure is ignored and the loop moves on to the next
            // path.
            try
            {
                var fileToMakeReadOnly = new FileInfo(fileToReverse);
                fileToMakeReadOnly.IsReadOnly = true;
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Reads the descriptor three times: all sections as the object to edit and write back, plus
    /// the access rules and the audit rules. Both rule reads take explicit rules only, as SIDs, so
    /// inherited entries are never copied or removed. Returns the files whose read-only bit the
    /// fallback route cleared.
    /// </summary>
    private List<string> ReplaceOwnerAndOrAccessRules(DirectoryInfo folder, string? sidToReplace, bool processOwnerStuff, bool processAceMigration)
    {
        List<string> originalReadOnlyFiles = [];
        try
        {
            // Paths longer than 255 characters get the \\?\ prefix, which lifts the classic path
            // length limit.
            if (folder.FullName.Length > 255)
            {
                folder = new DirectoryInfo(@"\\?\" + folder.FullName);
            }
            var sec1 = folder.GetAccessControl(AccessControlSections.All);
            var acl = folder.GetAccessControl(AccessControlSections.Access).GetAccessRules(true, false, typeof(SecurityIdentifier));

            // The rules come from separate reads, so adding to and removing from sec1 does not
            // alter the collections being walked.
            bool changed = MigrateAccessRules(sec1, acl, folder.FullName, processOwnerStuff, processAceMigration);
            var auditRules = folder.GetAccessControl(AccessControlSections.Audit).GetAuditRules(true, false, typeof(SecurityIdentifier));
            changed |= MigrateAuditRules(sec1, auditRules, folder.FullName, processOwnerStuff, processAceMigration);
            // Owner and group are only changed when processAceMigration is set, because that flag
            // is what they receive.
            changed |= MigrateOwner(sec1, processAceMigration, sidToReplace, folder.FullName);
            changed |= MigrateGroup(sec1, processAceMigration, folder.FullName);

            // In the gathering phase changed stays false anyway, since every Migrate method
            // returns or continues before modifying anything.
            if (!IsSidGatheringPhase && changed)
            {
                LogDebugUnlocked("Applying modified access controls to [{0}]", folder.FullName);
                folder.SetAccessControl(sec1);
            }
        }
        catch (UnauthorizedAccessException)
        {
            // Access denied from any step above, whether reading or writing, sends the folder down
            // the read-only route, which redoes all the work from fresh reads.
            Logger?.ReportInfo("Applying modified access controls to [{0}] failed. Changing temporarily this folder and its children chierarchy to not read-only." + Phase, folder.FullName);
            originalReadOnlyFiles = ReplaceOwnerAndOrAccessRulesOnReadOnlyFolder(folder, sidToReplace, processOwnerStuff, processAceMigration);
        }

        return originalReadOnlyFiles;
    }
    /// <summary>
    /// Clears the folder's read-only bit and that of every file beneath it, recording each cleared
    /// file, then repeats the migration and the write. The folder's attribute is restored here. The
    /// cleared files are only returned, and ProcessTransactionFolder marks them read-only again at
    /// its end.
    /// </summary>
    private List<string> ReplaceOwnerAndOrAccessRulesOnReadOnlyFolder(DirectoryInfo folder, string? sidToReplace, bool processOwnerStuff, bool processAceMigration)
    {
        var currentAttributes = folder.Attributes;
        var originalReadOnlyFiles = new List<string>();
        try
        {
            if (currentAttributes.HasFlag(FileAttributes.ReadOnly))
            {
                // Only the ReadOnly flag is cleared; the folder's other attributes stay as they
                // were.
                folder.Attributes &= ~FileAttributes.ReadOnly;
            }

            // The enumeration is recursive, so files in every subfolder are reset too, including
            // ones the earlier recursion has already processed.
            var files = folder.EnumerateFiles("*", new EnumerationOptions{ AttributesToSkip = FileAttributes.None, IgnoreInaccessible = true, RecurseSubdirectories = true});
            foreach (var f in files)
            {
                RemoveReadonlyAttribute(f, originalReadOnlyFiles);
            }

            var sec1 = folder.GetAccessControl(AccessControlSections.All);
            var acl = folder.GetAccessControl(AccessControlSections.Access).GetAccessRules(true, false, typeof(SecurityIdentifier));

            bool changed = MigrateAccessRules(sec1, acl, folder.FullName, processOwnerStuff, processAceMigration);
            var auditRules = folder.GetAccessControl(AccessControlSections.Audit).GetAuditRules(true, false, typeof(SecurityIdentifier));
            changed |= MigrateAuditRules(sec1, auditRules, folder.FullName, processOwnerStuff, processAceMigration);
            changed |= MigrateOwner(sec1, processAceMigration, sidToReplace, folder.FullName);
            changed |= MigrateGroup(sec1, processAceMigration, folder.FullName);

            // There is no gathering-phase check here, but in that phase changed is always false.
            if (changed)
            {
                try
                {
                    LogDebugUnlocked("Applying modified access controls to [{0}] (read-only route)", folder.FullName);
                    folder.SetAccessControl(sec1);
                }
                catch
                {
                    Logger?.LogError("Applying modified access controls to [{0}] failed (read-only route)", folder.FullName);

                    // Rethrown to the outer catch, which logs it again with the exception; the
                    // folder attribute is still reverted below.
                    throw;
                }
            }
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Failed to process folder {0}", folder.FullName);
        }

        // Runs after both success and failure, because the catch above does not rethrow.
        RevertFolderAttributes(folder, currentAttributes);
        return originalReadOnlyFiles;
    }

    /// <summary>
    /// A path is recorded only when its bit was actually cleared, so later only files that were
    /// read-only before are marked again.
    /// </summary>
    private void RemoveReadonlyAttribute(FileInfo file, List<string> originalReadOnlyFiles) 
    {
        try
        {
            if (file.IsReadOnly)
            {
                file.IsReadOnly = false;
                originalReadOnlyFiles.Add(file.FullName);
            }
        }
        catch(Exception ex)
        {
            LogDebug(ex, "Failed to remove read-only attribute from file [{0}]", file.FullName);
        }
    }

    /// <summary>
    /// Puts back only the ReadOnly flag, and only if the original attributes had it.
    /// </summary>
    private void RevertFolderAttributes(DirectoryInfo folder, FileAttributes originalAttributes)
    {
        var needsToBeReadOnly = originalAttributes.HasFlag(FileAttributes.ReadOnly);
        if (needsToBeReadOnly)
        {
            try
            {
                folder.Attributes |= FileAttributes.ReadOnly;
            }
            catch (Exception ex)
            {
                LogDebugUnlocked(ex, "Faild to apply read-only attribute to folder [{0}]", folder.FullName);
            }
        }
    }

    /// <summary>
    /// Same reads and migrations as for folders. An access denied on a file that is not read-only
    /// is rethrown to the parallel loop, which logs it per file.
    /// </summary>
    private void ReplaceOwnerAndOrAccessRules(FileInfo file, string? sidToReplace, bool processOwnerStuff, bool processAceMigration)
    {
        try
        {
            if (file.FullName.Length > 255)
            {
                file = new FileInfo(@"\\?\" + file.FullName);
            }

            var sec1 = file.GetAccessControl(AccessControlSections.All);
            var acl = file.GetAccessControl(AccessControlSections.Access).GetAccessRules(true, false, typeof(SecurityIdentifier));

            bool changed = MigrateAccessRules(sec1, acl, file.FullName, processOwnerStuff, processAceMigration);
            var auditRules = file.GetAccessControl(AccessControlSections.Audit).GetAuditRules(true, false, typeof(SecurityIdentifier));
            changed |= MigrateAuditRules(sec1, auditRules, file.FullName, processOwnerStuff, processAceMigration);
            changed |= MigrateOwner(sec1, processAceMigration, sidToReplace, file.FullName);
            changed |= MigrateGroup(sec1, processAceMigration, file.FullName);

            if (!IsSidGatheringPhase && changed)
            {
                LogDebug("Applying modified access controls to [{0}]", file.FullName);
                file.SetAccessControl(sec1);
            }
        }
        catch (UnauthorizedAccessException)
        {
            // Read-only is the only access denied case that gets a retry.
            if (file.IsReadOnly)
            {
                LogDebug("Applying modified access controls to [{0}] failed because file is read-only. Read-only will be temporarily removed.", file.FullName);
                ReplaceOwnerAndOrAccessRules_HandleRestrictedAcl(file, sidToReplace, processOwnerStuff, processAceMigration);
            }
            else
            {
                throw;
            }
        }
    }
    /// <summary>
    /// Clears read-only first, then redoes the reads and migrations from fresh descriptors.
    /// Read-only is set again in the finally block only when a write was attempted, and a failed
    /// write propagates to the parallel loop.
    /// </summary>
    private void ReplaceOwnerAndOrAccessRules_HandleRestrictedAcl(FileInfo file, string? sidToReplace, bool processOwnerStuff, bool processAceMigration)
    {
        file.IsReadOnly = false;
        var sec1 = file.GetAccessControl(AccessControlSections.All);
        var acl = file.GetAccessControl(AccessControlSections.Access).GetAccessRules(true, false, typeof(SecurityIdentifier));

        bool changed = MigrateAccessRules(sec1, acl, file.FullName, processOwnerStuff, processAceMigration);
        var auditRules = file.GetAccessControl(AccessControlSections.Audit).GetAuditRules(true, false, typeof(SecurityIdentifier));
        changed |= MigrateAuditRules(sec1, auditRules, file.FullName, processOwnerStuff, processAceMigration);
        changed |= MigrateOwner(sec1, processAceMigration, sidToReplace, file.FullName);
        changed |= MigrateGroup(sec1, processAceMigration, file.FullName);

        if (!IsSidGatheringPhase && changed)
        {
            try 
            {
                LogDebug("Applying modified access controls to read only file [{0}]", file.FullName);
                file.SetAccessControl(sec1);
            }
            catch(Exception ex)
            {
                LogDebug(ex, "Failed to apply access controls to read only file [{0}]", file.FullName);
                throw;
            }
            finally
            {
                try
                {
                    file.IsReadOnly = true;
                }
                catch (Exception ex)
                {
                    LogDebug(ex, "Failed to make file read-only: [{0}]", file.FullName);
                }
            }
        }
    }

    /// <summary>
    /// A given sidToReplace overrides the current owner; every caller here passes null, so the
    /// owner is read from the descriptor.
    /// </summary>
    private bool MigrateOwner(FileSystemSecurity objSecurity, bool processAceMigration, string? sidToReplace, string name)
    {
        if (!processAceMigration)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(sidToReplace))
        {
            sidToReplace = objSecurity.GetOwner(typeof(SecurityIdentifier))?.Value;
        }

        // On a failed validation the owner stays unchanged, and the log line carries the account
        // name when one resolves plus the validator's reason.
        bool sidIsValid = SidStringValidator.IsValidSid(sidToReplace, out var validationErrorMessage);
        if (!sidIsValid)
        {
            LogDebug("MigrateOwner - SID [{0}]{1} on [{2}] could not be migrated because: {3}",
                sidToReplace,
                () => FormatSid(sidToReplace),
                name,
                validationErrorMessage);
            return false;
        }

        // Resolve runs before the gathering check, so in that phase each owner SID is still looked
        // up even though nothing is changed.
        var newSid = ObjectIdentityTranslationTracker.Resolve(sidToReplace);
        if(IsSidGatheringPhase)
        {
            return false;
        }

        if (newSid == null)
        {
            LogDebug("MigrateOwner - SID [{0}]{1} on [{2}] could not be migrated because: There was no translation for the source SID", sidToReplace, () => FormatSid(sidToReplace), name);
            return false;
        }

        LogDebug("Setting new owner for SID [{0}]{1} on [{2}]", newSid, () => FormatSid(newSid), name);
        // Only the in-memory descriptor changes here; the caller writes it because the true result
        // makes changed true.
        objSecurity.SetOwner(new SecurityIdentifier(newSid));
        LogDebug("New owner set for SID [{0}]{1} on [{2}]", newSid, () => FormatSid(newSid), name);

        return true;
    }

    /// <summary>
    /// Follows the same steps as MigrateOwner for the primary group, except that the group always
    /// comes from the descriptor, and a failed read leaves the SID null before validation.
    /// </summary>
    private bool MigrateGroup(FileSystemSecurity objSecurity, bool processAceMigration, string name)
    {
        if (!processAceMigration)
        {
            return false;
        }

        string? sidToReplace = null;
        try
        {
            sidToReplace = objSecurity.GetGroup(typeof(SecurityIdentifier))?.Value;
        }
        catch (Exception ex)
        {
            LogDebug(ex, "Failed to get access controls' group ({0})", name);
        }

        bool sidIsValid = SidStringValidator.IsValidSid(sidToReplace, out var validationErrorMessage);
        if (!sidIsValid)
        {
            LogDebug("MigrateGroup - SID [{0}]{1} on [{2}] could not be migrated because: {3}",
                sidToReplace,
                () => FormatSid(sidToReplace),
                name,
                validationErrorMessage);
            return false;
        }

        var newSid = ObjectIdentityTranslationTracker.Resolve(sidToReplace);
        if(IsSidGatheringPhase)
        {
            return false;
        }

        if (newSid == null)
        {
            LogDebug("MigrateGroup - SID [{0}]{1} on [{2}] could not be migrated because: There was no translation for the source SID", sidToReplace, () => FormatSid(sidToReplace), name);
            return false;
        }

        LogDebug("Setting new group for SID [{0}]{1} on [{2}]", newSid, () => FormatSid(newSid), name);
        objSecurity.SetGroup(new SecurityIdentifier(newSid));

        return true;
    }

    /// <summary>
    /// Translating to NTAccount needs an account lookup; any exception, for example from an unknown
    /// or malformed SID, yields null.
    /// </summary>
    static string? ResolveSidToName(string sidString)
    {
        string? accountName = null;
        try
        {
            SecurityIdentifier localSid = new(sidString);
            accountName = localSid.Translate(typeof(NTAccount)).Value;
        }
        catch
        {
            accountName = null;
        }
        return accountName;
    }

    static string FormatSid(string sidString)
    {
        var translatedName = ResolveSidToName(sidString);
        if(translatedName == null)
        {
            return string.Empty;
        }
        return " (" + translatedName + ")";
    }

    /// <summary>
    /// For each explicit access rule whose SID validates and resolves, processCreation adds a copy
    /// for the new SID with the same rights, inheritance, propagation and type, and
    /// processAceMigration removes the original. With both flags set, an Allow Modify rule for
    /// source SID A that resolves to B ends up as an Allow Modify rule for B alone.
    /// </summary>
    private bool MigrateAccessRules(FileSystemSecurity objSecurity, AuthorizationRuleCollection acl, string name, bool processCreation, bool processAceMigration)
    {
        if(!processCreation && !processAceMigration)
        {
            return false;
        }

        bool modified = false;

        foreach (var rule1 in acl)
        {
            // Rules of any other type are skipped without change.
            if (rule1 is not FileSystemAccessRule ar)
            {
                LogDebug("MigrateAccessRules - Rule skipped because it is not a FileSystemAccessRule ({0})", name);
                continue;
            }

            var sidToReplace = ar.IdentityReference?.Value;
            if (sidToReplace == null)
            {
                LogDebug("MigrateAccessRules - Rule's identity is not set ({0}). Skipping this rule.", name);
                continue;
            }

            bool sidIsValid = SidStringValidator.IsValidSid(sidToReplace, out var validationErrorMessage);
            if (!sidIsValid)
            {
                LogDebug("MigrateAccessRules - SID [{0}]{1} on [{2}] could not be migrated because: {3}",
                    sidToReplace,
                    () => FormatSid(sidToReplace),
                    name,
                    validationErrorMessage);
                continue;
            }

            // The lookup happens before the gathering check, so every valid rule SID is passed to
            // Resolve in both phases.
            var newSidToBeUsed = ObjectIdentityTranslationTracker.Resolve(sidToReplace);
            if (IsSidGatheringPhase)
            {
                continue;
            }

            if (newSidToBeUsed == null)
            {
                LogDebug("MigrateAccessRules - SID [{0}]{1} on [{2}] could not be migrated because: There was no translation for the source SID", sidToReplace, () => FormatSid(sidToReplace), name);
                continue;
            }

            var rights = ar.FileSystemRights;
            var controlType = ar.AccessControlType;
            if (processCreation)
            {
                LogDebug("Adding Access Rule for SID [{0}]{1} on [{2}] with rights [{3}] and type [{4}]", newSidToBeUsed, () => FormatSid(newSidToBeUsed), name, rights, controlType);
                modified = true;
                // AccessRuleFactory takes the rights as an int, so the FileSystemRights value is
                // cast; the other fields are copied from the original rule.
                var rule = objSecurity.AccessRuleFactory(new SecurityIdentifier(newSidToBeUsed), (int)ar.FileSystemRights, ar.IsInherited, ar.InheritanceFlags, ar.PropagationFlags, ar.AccessControlType) as FileSystemAccessRule;
                objSecurity.AddAccessRule(rule!);
            }

            if (processAceMigration)
            {
                LogDebug("Removing Access Rule for SID [{0}]{1} from [{2}] with rights [{3}] and type [{4}]", sidToReplace, () => FormatSid(sidToReplace), name, rights, controlType);
                // Removes the entry matching the original rule's identity, rights and flags from
                // sec1.
                objSecurity.RemoveAccessRule(ar);
                modified = true;
            }
        }

        return modified;
    }

    /// <summary>
    /// Mirrors MigrateAccessRules for audit rules, copying the rights, inheritance, propagation and
    /// success or failure audit flags to the new SID.
    /// </summary>
    private bool MigrateAuditRules(FileSystemSecurity objSecurity, AuthorizationRuleCollection acl, string name, bool processCreation, bool processAceMigration)
    {
        if(!processCreation && !processAceMigration)
        {
            return false;
        }

        bool modified = false;
        foreach (var rule1 in acl)
        {
            if (rule1 is not FileSystemAuditRule ar)
            {
                LogDebug("MigrateAuditRules - Rule skipped because it is not a FileSystemAuditRule ({0})", name);
                continue;
            }

            var sidToReplace = ar.IdentityReference?.Value;
            if (ar.IdentityReference?.Value == null)
            {
                LogDebug("MigrateAuditRules - Rule's identity is not set ({0}). Skipping this rule.", name);
                continue;
            }

            bool sidIsValid = SidStringValidator.IsValidSid(sidToReplace, out var validationErrorMessage);
            if (!sidIsValid)
            {
                LogDebug("MigrateAuditRules - SID [{0}]{1} on [{2}] could not be migrated because: {3}",
                    sidToReplace,
                    () => FormatSid(sidToReplace),
                    name,
                    validationErrorMessage);
                continue;
            }

            var newSidToBeUsed = ObjectIdentityTranslationTracker.Resolve(sidToReplace);
            if (IsSidGatheringPhase)
            {
                continue;
            }

            if (newSidToBeUsed == null)
            {
                LogDebug("MigrateAuditRules - SID [{0}]{1} on [{2}] could not be migrated because: There was no translation for the source SID", sidToReplace, () => FormatSid(sidToReplace), name);
                continue;
            }

            var rights = ar.FileSystemRights;
            var controlType = ar.AuditFlags;
            if (processCreation)
            {
                LogDebug("Adding Audit Rule for SID [{0}]{1} on [{2}] with rights [{3}] and audit flags [{4}]", newSidToBeUsed, () => FormatSid(newSidToBeUsed), name, rights, controlType);
                modified = true;
                var rule = new FileSystemAuditRule(new SecurityIdentifier(newSidToBeUsed), ar.FileSystemRights, ar.InheritanceFlags, ar.PropagationFlags, ar.AuditFlags);
                objSecurity.AddAuditRule(rule);
            }

            if (processAceMigration)
            {
                LogDebug("Removing Audit Rule for SID [{0}]{1} from [{2}] with rights [{3}] and audit flags [{4}]", sidToReplace, () => FormatSid(sidToReplace), name, rights, controlType);
                objSecurity.RemoveAuditRule(ar);
                modified = true;
            }
        }

        return modified;
    }

    /// <summary>
    /// Used as the Where filter in ParseSharePaths; true means the path is not listed as ignored.
    /// </summary>
    private bool CheckFileToBeProcessed(string folderToTest)
    {
        return !AreasToIgnoreTracker.Exists(folderToTest);
    }
    #endregion

    /// <summary>
    /// Connects to a UNC path under the given account with WNetAddConnection2 when constructed, and
    /// cancels that connection with WNetCancelConnection2 on Dispose or finalisation.
    /// </summary>
    private class NetworkShareConnection : IDisposable
    {
        private readonly string _networkName;

        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2")]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        [DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2")]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        public NetworkShareConnection(string networkName, NetworkCredential credentials)
        {
            _networkName = networkName;

            var netResource = new NetResource
            {
                ResourceType = ResourceKind.Print,
                Usage = ResourceUsage.Connectable,
                DisplayType = ResourceDisplayType.Share,
                RemoteName = networkName
            };

            var userName = string.IsNullOrEmpty(credentials.Domain)
                ? credentials.UserName
                : credentials.Domain + "\\" + credentials.UserName;

            // A non-zero return is a Win32 error code, turned into a Win32Exception so that
            // ConnectToRemoteShare logs it and returns null.
            var result = WNetAddConnection2(netResource, credentials.Password, userName, 0);
            if (result != 0)
            {
                throw new Win32Exception(result, "Error connecting to remote share");
            }
        }

        /// <summary>
        /// The finalizer cancels the connection if Dispose was never called.
        /// </summary>
        ~NetworkShareConnection()
        {
            DisposeConnection(false);
        }

        public void Dispose()
        {
            DisposeConnection(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposeConnection(bool disposing)
        {
            // Force set to true closes the connection even if files on it are still open.
            WNetCancelConnection2(_networkName, 0, true);
        }

        /// <summary>
        /// Sequential layout matches the field order of the native NETRESOURCE structure that
        /// WNetAddConnection2 reads, so the field order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class NetResource
        {
            public ResourceKind ResourceType;
            public ResourceUsage Usage;
            public ResourceDisplayType DisplayType;
            /// <summary>
            /// Scope, LocalName, Comment and Provider keep their defaults; a null LocalName
            /// connects without mapping a local drive letter.
            /// </summary>
            public int Scope;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }

        /// <summary>
        /// These numbers are passed as they are to native code and must keep their values.
        /// </summary>
        public enum ResourceKind : int
        {
            Disk = 1,
            Print = 2,
            Reserved = 3,
            Container = 4,
            Other = 5,
        }

        public enum ResourceUsage : int
        {
            None = 0,
            Connectable = 1,
            Container = 2,
            Reserved = 8,
        }

        public enum ResourceDisplayType : int
        {
            Generic = 0,
            Domain = 1,
            Server = 2,
            Share = 3,
            Restricted = 4,
            Network = 5,
            Root = 6,
            ShareAdmin = 7,
            Directory = 8,
            Tree = 9,
            NdsContainer = 10,
            Unknown = 11,
        }
    }
}
