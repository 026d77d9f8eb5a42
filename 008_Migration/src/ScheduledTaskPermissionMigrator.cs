/*
 * Migrates Windows Task Scheduler folders and tasks to new accounts by walking the folder tree
 * depth-first from the root, handling each folder's own ACL, then its tasks, then its subfolders.
 * In the SID-changing phase, each task can have its principal, logon and session trigger users and
 * author rewritten and re-registered (add-and-remove mode only), and then its security descriptor
 * rewritten. In the other phase, the initial iteration only passes the task's account names to the
 * repository lookup. Names go through repository.Lookup and TranslateAccount, while SID strings go
 * through repository.Resolve. Failures inside a single task step are logged and the walk
 * continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32.TaskScheduler;
using Task = Microsoft.Win32.TaskScheduler.Task;

namespace Migration {
    internal sealed class ScheduledTaskPermissionMigrator : ISecurityWriter {
        public ScheduledTaskPermissionMigrator() : base() { }

        /// <summary>
        /// Entry point for one migration pass. The TaskService is opened once and shared by the
        /// whole recursive walk, then disposed at the end. Any exception that escapes the per-step
        /// handlers stops the rest of the walk and is logged as a single warning, tagged with the
        /// phase text from DescribePhase.
        /// </summary>
        public void ApplyAccessRule(bool changeSids,
            bool isInitialIteration, Runbook runbook,
            MigrationMode mode,
            IDocumentRepository repository,
            ILoggingContext logger) {
            try {
                // Both operands are plain bools, so the non-short-circuit & gives the same result
                // as &&. The warning is emitted once per run, on the first SID-changing pass,
                // because OnlyAdd never reaches the principal, trigger or author updates.
                if (isInitialIteration & changeSids) {
                    switch (mode) {
                    case MigrationMode.OnlyAdd:
                        logger.ReportWarning(
                            "Scheduled Tasks will not have authors or triggers changed as runbook set to 'Only add permissions'");
                        break;
                    }
                }

                using (TaskService ts = new TaskService()) {
                    MigrateFolder(changeSids,
                        isInitialIteration, runbook, ts, ts.RootFolder,
                        mode, repository,
                        logger);
                }
            }
            catch (Exception ex) {
                logger.ReportWarning(ex,
                    "Failed to migrate Windows Scheduled Tasks permissions. " +
                    DescribePhase(changeSids,
                        isInitialIteration));
            }
        }

        /// <summary>
        /// Recursive worker. Every call works on one folder and hands the same TaskService and
        /// settings down to its subfolders.
        /// </summary>
        private static void MigrateFolder(bool changeSids,
            bool isInitialIteration, Runbook runbook,
            TaskService taskService, TaskFolder folder,
            MigrationMode mode,
            IDocumentRepository repository,
            ILoggingContext logger) {
            TaskFolder currentFolder = folder;
            // The folder ACL is updated before the folder's tasks are enumerated. UpdateFolderAcl
            // logs and swallows its own failures, so a folder that cannot be updated still has its
            // tasks processed.
            if (changeSids) {
                TaskFolder updatedFolder = UpdateFolderAcl(
                    currentFolder, repository, mode,
                    logger);
            }

            foreach (Task task in currentFolder.EnumerateTasks()) {
                Task currentTask = task;
                if (changeSids) {
                    switch (mode) {
                    case MigrationMode.AddAndRemove:
                        // Password-based principals cannot be re-registered here, because
                        // RegisterTask would throw through GetPassword. This break only leaves the
                        // switch, so the task still reaches UpdateTaskAcl below.
                        if (currentTask.Definition.Principal.RequiresPassword()) {
                            logger.ReportWarning(
                                "Windows Scheduled Task can not be migrated as it requires a password: '{0}' in folder '{1}'.",
                                new object[2]{task.Name, task.Folder.Path});
                            break;
                        }

                        Task resetTask = UpdatePrincipalAndTriggers(
                            taskService, currentTask,
                            runbook, repository,
                            logger);
                        // A null result means registration failed and was logged. Re-fetching by
                        // path discards the in-memory edits and gives the author step the task as
                        // it is currently registered.
                        currentTask = resetTask ?? taskService.GetTask(currentTask.Path);
                        Task updatedTask = UpdateAuthor(
                            runbook, taskService, currentTask, repository, logger);
                        // Same recovery as above. UpdateTaskAcl then works on the latest
                        // registered copy, so the ACL change is applied to that task rather than
                        // to a stale object.
                        currentTask = updatedTask ?? taskService.GetTask(currentTask.Path);
                        break;
                    }

                    Task aclUpdatedTask = UpdateTaskAcl(currentTask,
                        repository, mode, logger);
                } else if (isInitialIteration) {
                    LookupTaskAccounts(currentTask,
                        runbook, repository);
                }
            }

            // Subfolders are visited after all tasks of the current folder, giving a pre-order
            // depth-first traversal.
            foreach (TaskFolder subFolder in currentFolder.SubFolders) {
                MigrateFolder(changeSids, isInitialIteration,
                    runbook, taskService, subFolder,
                    mode, repository, logger);
            }
        }

        /// <summary>
        /// Passes the principal, the author and the user of each logon or session-state trigger to
        /// LookupAccount. Other trigger types carry no user and are skipped.
        /// </summary>
        private static void LookupTaskAccounts(Task task,
            Runbook runbook, IDocumentRepository repository) {
            string account = IsAccountName(
                task.Definition.Principal.UserId).HasValue
                ? task.Definition.Principal.UserId
                : task.Definition.Principal.Account;
            LookupAccount(account, runbook.Id, repository);
            LookupAccount(task.Definition.RegistrationInfo.Author,
                runbook.Id, repository);
            foreach (Trigger trigger in task.Definition.Triggers) {
                LogonTrigger lt = trigger as LogonTrigger;
                SessionStateChangeTrigger ssct;
                if (lt != null) { LookupAccount(lt.UserId, runbook.Id, repository); continue; }
                ssct = trigger as SessionStateChangeTrigger;
                if (ssct != null) { LookupAccount(ssct.UserId, runbook.Id, repository); }
            }
        }

        /// <summary>
        /// Only values that IsAccountName classifies as names (true) reach repository.Lookup. SIDs,
        /// blank values and bare names without '\' or '@' are skipped.
        /// </summary>
        private static void LookupAccount(string account,
            Guid runbookId, IDocumentRepository repository) {
            if (IsAccountName(account).GetValueOrDefault()) {
                AccountTranslation translation = repository.Lookup(runbookId, account);
            }
        }

        /// <summary>
        /// Writes the task's in-memory definition back to the scheduler and returns the registered
        /// task. There are three paths. A changed principal or a password-based logon re-registers
        /// with explicit credentials in the task's own folder when a password is needed or
        /// compatibility is V2 or later. A changed principal on an older, password-less task
        /// re-registers by name on the root folder. All other edits use RegisterChanges and a fresh
        /// GetTask.
        /// </summary>
        private static Task RegisterTask(TaskService taskService,
            Task task, ILoggingContext logger,
            bool principalChanged = false) {
            TaskDefinition taskDefinition = task.Definition;
            try {
                Task updatedTask = null;
                bool requiresPassword = taskDefinition.Principal.RequiresPassword();
                bool shouldHaveAuthorSet = IsCompatibleWithV2(task);
                if (principalChanged || requiresPassword) {
                    if (requiresPassword || shouldHaveAuthorSet) {
                        // GetDirectoryName strips the task name from the path, for example
                        // "\Folder\Task" becomes "\Folder", so the task is registered again in the
                        // folder it came from.
                        TaskFolder f = taskService.GetFolder(
                            System.IO.Path.GetDirectoryName(task.Path));
                        string taskName = task.Name;
                        TaskDefinition definition = taskDefinition;
                        TaskCreation creation = TaskCreation.Update;
                        string userId = IsAccountName(
                            taskDefinition.Principal.UserId).HasValue
                            ? taskDefinition.Principal.UserId
                            : taskDefinition.Principal.Account;
                        // When requiresPassword is true, GetPassword throws. That path therefore
                        // always ends in the catch below, which logs the principal details and
                        // rethrows.
                        string password = GetPassword(taskDefinition.Principal);
                        TaskLogonType logonType =
                            task.Definition.Principal.LogonType;
                        // A null SDDL leaves the task's security to the scheduler; ACLs are
                        // handled separately by UpdateTaskAcl.
                        string sddl = null;
                        updatedTask = f.RegisterTaskDefinition(taskName, definition,
                            creation, userId, password,
                            logonType, sddl);
                    }
                    else {
                        updatedTask = taskService.RootFolder.RegisterTaskDefinition(
                            task.Name, taskDefinition);
                    }
                }
                else {
                    task.RegisterChanges();
                    updatedTask = taskService.GetTask(task.Path);
                }

                return updatedTask;
            }
            catch {
                // Every access is null-conditional so the diagnostic log line itself cannot throw
                // and hide the original exception. The bare throw preserves that exception's stack
                // for the caller's handler.
                string logonTypeName = taskDefinition?.Principal?.LogonType != null
                    ? Enum.GetName(typeof(TaskLogonType), taskDefinition.Principal.LogonType)
                    : null;
                logger.ReportInfo(
                    "Task definition: Name: {0}, Principal's User Id: {1}, Requires Password: {2}, Logon Type: {3}",
                    new object[4] {
                        task?.Name, taskDefinition?.Principal?.UserId,
                        taskDefinition?.Principal?.RequiresPassword(),
                        logonTypeName
                    });
                throw;
            }
        }

        private static bool IsCompatibleWithV2(Task task) {
            return task.Definition.Settings.Compatibility >= TaskCompatibility.V2;
        }

        /// <summary>
        /// Returns null only when the principal exists and does not need a password. A null
        /// principal or a password-based logon throws, naming the logon type in the message.
        /// </summary>
        private static string GetPassword(TaskPrincipal principal) {
            if (principal?.RequiresPassword() == false) { return null; }

            var logonTypeName = principal?.LogonType != null
                ? Enum.GetName(typeof(TaskLogonType), principal.LogonType)
                : null;
            throw new Exception("User password is required for logon type '" + logonTypeName + "'");
        }

        /// <summary>
        /// Returns the replacement for an account, or null to mean "leave unchanged". Names are
        /// translated through repository.Lookup and TranslateAccount, SID strings through
        /// repository.Resolve, and values IsAccountName cannot classify are never changed.
        /// </summary>
        private static string GetUpdatedAccount(string accountKind,
            Task task, string account,
            Runbook runbook,
            IDocumentRepository repository,
            ILoggingContext logger) {
            bool? isAccountName = IsAccountName(account);
            if (isAccountName != null) {
                string updatedAccount = isAccountName.GetValueOrDefault()
                    ? TranslateAccount(accountKind, task,
                        account, runbook.TargetDomain,
                        repository.Lookup(runbook.Id, account),
                        logger)
                    : repository.Resolve(account);
                if (updatedAccount != null) {
                    bool isSame = false;
                    // SIDs are compared as SecurityIdentifier objects rather than as text, so two
                    // spellings of the same SID count as unchanged. This constructor throws if the
                    // resolved value is not a valid SID.
                    if (isAccountName == false) {
                        isSame = new SecurityIdentifier(account).Equals(
                            new SecurityIdentifier(updatedAccount));
                    }

                    if ((bool)isAccountName) {
                        isSame = account.Equals(
                            updatedAccount, StringComparison.InvariantCultureIgnoreCase);
                    }

                    if (!isSame) { return updatedAccount; }
                }
            }

            return null;
        }

        private static Task UpdateAuthor(Runbook runbook,
            TaskService taskService, Task task,
            IDocumentRepository repository,
            ILoggingContext logger) {
            string author = null;
            string updatedAuthor = null;
            try {
                author = task.Definition.RegistrationInfo.Author;
                if (!IsAccountName(author).GetValueOrDefault()) { return task; }

                AccountTranslation translation = repository.Lookup(
                    runbook.Id, author);
                updatedAuthor = TranslateAccount("Author", task, author,
                    runbook.TargetDomain, translation, logger);

                if (updatedAuthor == null) { return task; }

                TaskFolder taskFolder = task.Folder;
                TaskDefinition td = task.Definition;
                td.RegistrationInfo.Author = updatedAuthor;
                // principalChanged is left false, so for the password-less tasks that reach this
                // point, RegisterTask takes the RegisterChanges path.
                task = RegisterTask(taskService,
                    task, logger);
                logger.ReportInfo(
                    "Updated author '{0}' to new author: '{1}' for Windows Scheduled Task: '{2}'",
                    new object[3] { author, updatedAuthor, task.Name });
                return task;
            }
            catch (Exception ex) {
                logger.ReportWarning(ex,
                    "Failed to update author from '{0}' to '{1}' for Windows Scheduled Task '{2}' in folder '{3}'.",
                    new object[4] { author, updatedAuthor, task.Name, task.Folder.Path });
            }

            return null;
        }

        private static string TranslateAccount(string accountKind,
            Task task, string account,
            string domain, AccountTranslation translation,
            ILoggingContext logger) {
            if (translation == null) { return null; }

            string username = null;
            bool isDomain = false;
            if (translation.SamAccountNames.Count > 0) {
                if (translation.SamAccountNames.Count > 1) {
                    logger.ReportInfo(
                        "{0} '{1}' for scheduled task '{2}' in folder '{3}' has multiple to SAM username translations. {0} will stay as is.",
                        new object[4] { accountKind, account, task.Name,
                            task.Folder.Path });
                }
                else {
                    isDomain = true;
                    username = translation.SamAccountNames.First();
                }
            }
            else if (translation.UserPrincipalNames.Count > 0) {
                if (translation.UserPrincipalNames.Count > 1) {
                    logger.ReportInfo(
                        "{0} '{1}' for scheduled task '{2}' in folder '{3}' has multiple to UPN translations. {0} will stay as is.",
                        new object[4] { accountKind, account, task.Name,
                            task.Folder.Path });
                }
                else {
                    username = translation.UserPrincipalNames.First();
                }
            }

            if (username == null) { return null; }

            return !isDomain ? username : (domain + "\\" + username);
        }

        /// <summary>
        /// Edits the principal and trigger users in memory, then registers once if either changed.
        /// principalChanged is passed on so that a new principal forces the credential-carrying
        /// re-registration, while trigger-only edits use RegisterChanges. A registration failure is
        /// logged and returns null.
        /// </summary>
        private static Task UpdatePrincipalAndTriggers(TaskService taskService,
            Task task, Runbook runbook,
            IDocumentRepository repository,
            ILoggingContext logger) {
            Task udpatedTask = task;
            udpatedTask = UpdatePrincipal(udpatedTask,
                runbook, repository,
                logger, out bool principalChanged);
            udpatedTask = UpdateTriggers(udpatedTask,
                runbook, repository,
                logger, out bool triggerUserChanged);
            try {
                if (principalChanged || triggerUserChanged) {
                    udpatedTask = RegisterTask(taskService,
                        udpatedTask, logger, principalChanged);
                }
            }
            catch (Exception le) {
                logger.ReportWarning(le,
                    "Failed to migrate the Windows Scheduled Task '{0}' in folder '{1}'.",
                    new object[2]{task.Name, task.Folder.Path});
                return null;
            }

            return udpatedTask;
        }

        /// <summary>
        /// The new value is always written to UserId, even when the current value was read from
        /// Account. principalChanged tells the caller whether the definition was modified.
        /// </summary>
        private static Task UpdatePrincipal(Task task,
            Runbook runbook, IDocumentRepository repository,
            ILoggingContext logger, out bool principalChanged) {
            principalChanged = false;
            string currentPrincipal = IsAccountName(
                    task.Definition.Principal.UserId).HasValue
                ? task.Definition.Principal.UserId
                : task.Definition.Principal.Account;
            string updatedPrincipal = GetUpdatedAccount("Principal", task, currentPrincipal,
                runbook, repository,
                logger);

            if (updatedPrincipal == null) { return task; }

            principalChanged = true;
            TaskDefinition td = task.Definition;
            td.Principal.UserId = updatedPrincipal;
            logger.ReportInfo(
                "Migrating principal for Windows Scheduled Task '{0}' in folder '{1}' from {2} to {3}.",
                new object[] { task.Name, task.Folder.Path, currentPrincipal, updatedPrincipal});
            return task;
        }

        /// <summary>
        /// Only LogonTrigger and SessionStateChangeTrigger carry a user id. changedCount lets one
        /// log line cover every modified trigger of the task.
        /// </summary>
        private static Task UpdateTriggers(Task task,
            Runbook runbook,
            IDocumentRepository repository,
            ILoggingContext logger, out bool triggersChanged) {
            TaskDefinition td = task.Definition;
            int changedCount = 0;
            foreach (Trigger tf in td.Triggers) {
                LogonTrigger lt = tf as LogonTrigger;
                if (lt != null) {
                    string newUser =
                        GetUpdatedAccount("Trigger's user", task, lt.UserId,
                            runbook, repository,
                            logger);
                    if (newUser != null) {
                        lt.UserId = newUser;
                        changedCount++;
                    }
                }
                else {
                    SessionStateChangeTrigger ssct = tf as SessionStateChangeTrigger;
                    if (ssct != null) {
                        string newUser = GetUpdatedAccount("Trigger's user", task, ssct.UserId,
                            runbook, repository,
                            logger);
                        if (newUser != null) {
                            ssct.UserId = newUser;
                            changedCount++;
                        }
                    }
                }
            }

            triggersChanged = changedCount > 0;
            if (triggersChanged) {
                logger.ReportInfo(
                    "Updating triggers for task '{0}' in folder '{1}'",
                    new object[2] { task.Name, task.Folder.Path });
            }

            return task;
        }

        /// <summary>
        /// Reads the full security descriptor as SDDL, parses it into a RawSecurityDescriptor and
        /// edits that copy in place. The result is written back only when UpdateSecurityDescriptor
        /// reports a change. Failures are logged and return null.
        /// </summary>
        private static Task UpdateTaskAcl(Task task,
            IDocumentRepository repository, MigrationMode mode,
            ILoggingContext logger) {
            try {
                TaskSecurity taskSecurity = task.GetAccessControl(AccessControlSections.All);
                string securityDescriptor =
                    taskSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.All);
                RawSecurityDescriptor rsd = new RawSecurityDescriptor(securityDescriptor);
                bool requiresPermissionsUpdate = UpdateSecurityDescriptor(
                    rsd, mode,
                    repository);
                if (!requiresPermissionsUpdate) { return task; }

                // The edited descriptor is serialised back to SDDL because TaskSecurity is updated
                // through its SDDL form, not from the raw object.
                taskSecurity.SetSecurityDescriptorSddlForm(rsd.GetSddlForm(AccessControlSections.All),
                    AccessControlSections.All);
                task.SetAccessControl(taskSecurity);
                logger.ReportInfo(
                    "Updated ACLs for Windows Scheduled Task '{0}' in folder '{1}'.",
                    new object[2] { task.Name, task.Folder.Path });
                return task;
            }
            catch (Exception lf) {
                logger.ReportWarning(lf,
                    "Failed to update ACLs for Windows Scheduled Task '{0}' in folder '{1}'.",
                    new object[2] { task.Name, task.Folder.Path });
            }

            return null;
        }

        /// <summary>
        /// Same read, edit and conditional write-back sequence as UpdateTaskAcl, applied to a
        /// folder's security descriptor.
        /// </summary>
        private static TaskFolder UpdateFolderAcl(TaskFolder folder,
            IDocumentRepository repository, MigrationMode mode,
            ILoggingContext logger) {
            try {
                TaskSecurity taskSecurity = folder.GetAccessControl(AccessControlSections.All);
                string securityDescriptor =
                    taskSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.All);
                RawSecurityDescriptor rsd = new RawSecurityDescriptor(securityDescriptor);
                bool requiresPermissionsUpdate = UpdateSecurityDescriptor(
                    rsd, mode,
                    repository);
                if (!requiresPermissionsUpdate) { return folder; }

                taskSecurity.SetSecurityDescriptorSddlForm(rsd.GetSddlForm(AccessControlSections.All),
                    AccessControlSections.All);
                folder.SetAccessControl(taskSecurity);
                logger.ReportInfo(
                    "Updated ACLs for Windows Scheduled Task Folder '{0}'.",
                    new object[]{folder.Path});
                return folder;
            }
            catch (Exception lf) {
                logger.ReportWarning(lf,
                    "Failed to update ACLs for Windows Scheduled Task Folder '{0}'.",
                    new object[]{folder.Path});
            }

            return null;
        }

        /// <summary>
        /// The owner and group are only replaced in AddAndRemove mode, while the DACL and SACL are
        /// processed in both modes. The non-short-circuit |= makes every part run even after an
        /// earlier part reports a change. The result is true when anything in the descriptor was
        /// modified.
        /// </summary>
        private static bool UpdateSecurityDescriptor(RawSecurityDescriptor descriptor,
            MigrationMode mode, IDocumentRepository repository) {
            bool requiresManualPermissionUpdate = false;
            if (mode == MigrationMode.AddAndRemove) {
                requiresManualPermissionUpdate |= UpdateGroup(descriptor, repository);
                requiresManualPermissionUpdate |= UpdateOwner(descriptor, repository);
            }

            if (descriptor.DiscretionaryAcl != null) {
                requiresManualPermissionUpdate |= UpdateAcl(descriptor.DiscretionaryAcl,
                    mode, repository);
            }

            if (descriptor.SystemAcl != null) {
                requiresManualPermissionUpdate |= UpdateAcl(descriptor.SystemAcl, 
                    mode, repository);
            }

            return requiresManualPermissionUpdate;
        }

        /// <summary>
        /// Any non-null SID returned by Resolve replaces the group and is reported as a change,
        /// without comparing it to the current SID.
        /// </summary>
        private static bool UpdateGroup(RawSecurityDescriptor descriptor,
            IDocumentRepository repository) {
            string currentSid = descriptor.Group?.Value;
            if (currentSid != null) {
                if (SidStringValidator.IsValid(currentSid)) {
                    string newSid =
                        repository.Resolve(currentSid);
                    if (newSid != null) {
                        descriptor.Group = new SecurityIdentifier(newSid);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same rule as UpdateGroup, applied to the owner SID.
        /// </summary>
        private static bool UpdateOwner(RawSecurityDescriptor descriptor,
            IDocumentRepository repository) {
            string currentSid = descriptor.Owner?.Value;
            if (currentSid != null) {
                if (SidStringValidator.IsValid(currentSid)) {
                    string newSid = repository.Resolve(currentSid);
                    if (newSid != null) {
                        descriptor.Owner = new SecurityIdentifier(newSid);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For every KnownAce whose SID resolves, a copy with the new SID is queued. In
        /// AddAndRemove mode the original's index is also recorded for removal, while OnlyAdd keeps
        /// the original. ACEs that are not KnownAce, or whose SID is unresolved or rejected by
        /// SidStringValidator, stay as they are.
        /// </summary>
        private static bool UpdateAcl(RawAcl acl,
            MigrationMode mode, IDocumentRepository repository) {
            List<GenericAce> addedAces = new List<GenericAce>();
            Stack<int> removedIndexes = new Stack<int>();
            bool requiresPermissionsUpdate;
            for (int index = 0; index < acl.Count; index++) {
                GenericAce ga = acl[index];
                KnownAce ka = ga as KnownAce;
                if (ka != null) {
                    if (ka.SecurityIdentifier != null) {
                        string securityIdentifier = ka.SecurityIdentifier.Value;
                        if (SidStringValidator.IsValid(securityIdentifier)) {
                            string newSid =
                                repository.Resolve(securityIdentifier);
                            if (newSid != null) {
                                switch (mode) {
                                case MigrationMode.OnlyAdd:
                                    break;
                                case MigrationMode.AddAndRemove:
                                    removedIndexes.Push(index);
                                    break;
                                }

                                // Copy keeps the original's type, flags and access mask, so only
                                // the SID differs. The copy is appended later, so it does not keep
                                // the original's position.
                                KnownAce updatedAce = ga.Copy() as KnownAce;
                                if (updatedAce != null) {
                                    updatedAce.SecurityIdentifier =
                                        new SecurityIdentifier(newSid);
                                    addedAces.Add(updatedAce);
                                }
                            }
                        }
                    }
                }
            }

            requiresPermissionsUpdate = addedAces.Count > 0 || removedIndexes.Count > 0;
            // Here we effectively delete the Aces that have been replaced with new ones with updated SIDs
            while (removedIndexes.Count > 0) {
                acl.RemoveAce(removedIndexes.Pop());
            }

            // Copies are appended only after the removals, so the removal indexes still refer to
            // the original layout.
            foreach (GenericAce ace in addedAces) { acl.InsertAce(acl.Count, ace); }

            return requiresPermissionsUpdate;
        }

        private static bool? IsAccountName(string value) {
            try {
                // A null value throws ArgumentNullException, which derives from ArgumentException,
                // so null also reaches the catch and yields null.
                SecurityIdentifier sid = new SecurityIdentifier(value);
                return false;
            }
            catch (ArgumentException) {
                // Not an SID so:
                if (string.IsNullOrWhiteSpace(value)) {
                    bool? result = null;
                    return result;
                }

                if (value.Contains('\\') || value.Contains('@')) {
                    return true;
                }

                bool? result2 = null;
                return result2;
            }
        }

        /// <summary>
        /// Builds the suffix for the failure warning; for example, changeSids true with
        /// isInitialIteration false gives "(Phase: Sids change; Iteration: Second)". Every Append
        /// returns the same builder, so the result is one string.
        /// </summary>
        private static string DescribePhase(bool changeSids,
            bool isInitialIteration) {
            StringBuilder builder = new StringBuilder(50);
            StringBuilder phaseBuilder = builder.Append("(Phase: ");
            builder.Append(changeSids ? "Sids change" : "Usernames change");
            StringBuilder iterationBuilder = builder.Append("; Iteration: ");
            StringBuilder iterationValueBuilder = builder.Append(isInitialIteration ? "Initial" : "Second");
            StringBuilder closingBuilder = builder.Append(")");

            return builder.ToString();
        }
    }
}
