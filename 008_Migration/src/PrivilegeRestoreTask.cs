/*
 * Restores a runbook's permissions on a server by running each enabled permission category through
 * its own injected collaborator, all sharing one document repository and logger. RunPhaseAsync
 * sets the order: it stores the runbook and drops ignored areas, adds an AppX Active Setup record,
 * and calls AdjustPrivilege with false for three privileges. It then runs a services-and-tasks
 * pass, remote shares, and a files-and-settings pass. Each pass runs a second time, with firstPass
 * false, when the repository call after it returns true. Finally it repeats the privilege calls
 * with true and runs the finishing calls.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Migration {
    /// <summary>
    /// A PhaseRunner specialised for PermissionUpdateTask. Its work is synchronous: every result is
    /// an already-completed Task, and the flags on the task decide which categories run.
    /// </summary>
    internal class PrivilegeRestoreTask : PhaseRunner<PermissionUpdateTask> {
        // This Runbook Action is a slimmed down migration used for recovery purposes
        // It will attempt to perform some basic actions required to recover a server to defaults.
        // e.g. it will attempt to set correct user rights, scheduled tasks, service users and file system permissions


        private readonly IDocumentRepository _documentRepository;
        /// <summary>
        /// Each collaborator covers one category or finishing step. Most of them take
        /// _documentRepository and a section-scoped logger as arguments rather than holding shared
        /// state here.
        /// </summary>
        private readonly IRunbookStore _runbookStore;
        private readonly IPolicyHandler _policyHandler;
        private readonly IEventPublisher _eventPublisher;
        private readonly IRecordWriter _recordWriter;
        private readonly IHandler _handler;
        private readonly IPollHandler _pollHandler;
        private readonly IStateWriter _stateWriter;
        private readonly IResponseWriter _responseWriter;
        private readonly ISecurityWriter _securityWriter;
        private readonly IPhaseHandler _phaseHandler;
        private readonly IFileTransfer2 _fileTransfer;
        private readonly IPackageSigner _packageSigner;
        private readonly IRequestProcessor _requestProcessor;
        private readonly IEventSink3 _eventSink;
        /// <summary>
        /// valueConverter and submitter go only to the base class. Every other argument is stored
        /// as given, without null checks, so a missing collaborator fails only when its category is
        /// reached.
        /// </summary>
        public PrivilegeRestoreTask(
            IValueConverter valueConverter,
            ISubmitter submitter,
            IDocumentRepository documentRepository,
            IRunbookStore runbookStore,
            IPolicyHandler policyHandler,
            IEventPublisher eventPublisher,
            IRecordWriter recordWriter,
            IHandler handler,
            IPollHandler pollHandler,
            IStateWriter stateWriter,
            ISecurityWriter securityWriter,
            IResponseWriter responseWriter,
            IPhaseHandler phaseHandler,
            IFileTransfer2 fileTransfer,
            IPackageSigner packageSigner,
            IRequestProcessor requestProcessor,

            IEventSink3 eventSink)
            : base(valueConverter, submitter)
        {
            _documentRepository = documentRepository;
            _runbookStore = runbookStore;
            _policyHandler = policyHandler;
            _eventPublisher = eventPublisher;
            _recordWriter = recordWriter;
            _stateWriter = stateWriter;
            _handler = handler;
            _pollHandler = pollHandler;
            _responseWriter = responseWriter;
            _securityWriter = securityWriter;
            _phaseHandler = phaseHandler;
            _fileTransfer = fileTransfer;
            _packageSigner = packageSigner;
            _requestProcessor = requestProcessor;
            _eventSink = eventSink;
        }

        /// <summary>
        /// Every return path yields true. Any exception from a collaborator propagates out of this
        /// synchronous body.
        /// </summary>
        protected override Task<bool> RunPhaseAsync(Runbook runbook, PermissionUpdateTask task, System.Threading.CancellationToken cancellationToken) {

            // DoNotUpdate returns before anything is stored, removed or privileged, so this mode
            // leaves the server untouched.
            if (task.PermissionUpdateType == MigrationMode.DoNotUpdate) {
                return Task.FromResult(true);
            }

            // The runbook is stored before the ignored areas are removed and before any category
            // step that later receives the same repository.
            _documentRepository.Store(runbook, Logger);
            _runbookStore.Remove(task.AreasToIgnore);

            // The AppX record is created before the privilege calls, so it does not depend on
            // them.
            CreateAppxRestoreRecord(runbook, task);

            Logger.Info("Acquiring privileges");

            // SeTakeOwnershipPrivilege, SeBackupPrivilege and SeRestorePrivilege are the Windows
            // privileges that let a process take ownership of objects and read or write them
            // regardless of their ACLs. The file and registry steps below rely on them.
            var processHandle = Process.GetCurrentProcess().Handle;
            var takeOwnershipAdjusted = PrivilegeHelper.AdjustPrivilege(processHandle, "SeTakeOwnershipPrivilege", false);
            var backupAdjusted = PrivilegeHelper.AdjustPrivilege(processHandle, "SeBackupPrivilege", false);
            var restoreAdjusted = PrivilegeHelper.AdjustPrivilege(processHandle, "SeRestorePrivilege", false);

            // Services, scheduled tasks, IIS and SQL logons go first, with firstPass true.
            MigrateServicesAndTasks(runbook, task, true, cancellationToken);

            // The second pass uses the same steps but passes firstPass false, which collaborators
            // such as _securityWriter and _requestProcessor receive.
            if (_documentRepository.Remove(runbook, Logger)) {
                // run this again in case something from the first pass was wrong.
                MigrateServicesAndTasks(runbook, task, false, cancellationToken);
            }

            // Remote shares run exactly once here, between the two pass groups, with the leading
            // flag true. The files-and-settings pass calls the same signer again with false.
            MigrateRemoteShares(runbook, task, cancellationToken);


            _documentRepository.Contains(runbook, Logger);

            // Profiles, file system, user rights, shares, printers, remote locations and SQL
            // logons run after the services group, with firstPass true.
            MigrateFilesAndSettings(runbook, task, true, cancellationToken);

            if (_documentRepository.Contains(runbook, Logger)) {
                // run this again in case something from the first pass was wrong.
                MigrateFilesAndSettings(runbook, task, false, cancellationToken);
            }


            // Local group members are written once, after both pass groups, and only when the task
            // asks for them.
            if (task.UpdateLocalGroupPermissions) {
                // restore profile local group members
                _recordWriter.WriteRecordBatch(runbook, task.PermissionUpdateType, Logger.ForSection("Restore Local Group Members"));
            }

            // The same three privileges are adjusted again, this time with true, only after every
            // category step has finished.
            var ud = PrivilegeHelper.AdjustPrivilege(processHandle, "SeTakeOwnershipPrivilege", true);
            ud = PrivilegeHelper.AdjustPrivilege(processHandle, "SeBackupPrivilege", true);
            ud = PrivilegeHelper.AdjustPrivilege(processHandle, "SeRestorePrivilege", true);
            // The finishing calls on _responseWriter, _fileTransfer and _eventSink run after the
            // privilege calls, in this order. OnStopped is the last call before returning.
            _responseWriter.CompleteUpdates(runbook, Logger);


            _fileTransfer.Finish(runbook, Logger);


            task.RemotePermissionsPassword = KeyMaterial.Key;
            _eventSink.OnStopped(runbook, Logger);

            return Task.FromResult(true);
        }

        /// <summary>
        /// Adds an Active Setup entry only when three conditions all hold: the runbook has a
        /// DomainJoinRunbook2 phase, that phase backed up AppX applications, and Windows profile
        /// permissions are being updated. Otherwise it does nothing.
        /// </summary>
        private void CreateAppxRestoreRecord(Runbook runbook, PermissionUpdateTask task) {

            DomainJoinRunbook2? domainJoinPhase = runbook.GetPhase<DomainJoinRunbook2>();
            if (domainJoinPhase != null) {
                if (domainJoinPhase.HasBackedupAppXApplications) {


                    if (task.UpdateWindowsProfilePermissions) {
                        //add restore ability
                        string commandLine = $"\"{SessionProcessLauncher.NotifyPath}\" -appx \"{runbook.Id}\"";
                        _phaseHandler.Handle(runbook, ActiveSetupConstants.LogLevel.Information, commandLine, Logger);
                        Logger.Info("Created Active Setup record to restore AppX Applications");
                    }
                }
            }

        }

        /// <summary>
        /// Calls the signer with its leading flag set to true and the task's remote credentials and
        /// share list, only when remote file share permissions are enabled. The cancellation token
        /// is accepted but not forwarded.
        /// </summary>
        protected void MigrateRemoteShares(Runbook runbook, PermissionUpdateTask task, System.Threading.CancellationToken cancellationToken) {

            if (task.UpdateRemoteFileSharePermissions) {
                _packageSigner.SignPackage(
                    true,
                    task.PermissionUpdateType,
                    task.RemotePermissionsUsername,
                    task.RemotePermissionsPassword,
                    task.RemotePermissionsFileShares,
                    Logger.ForSection("Remote File Shares"),
                    _documentRepository,
                    _runbookStore
                );
            }
        }
        /// <summary>
        /// Runs the profile and data categories in a fixed order, each guarded by its task flag.
        /// firstPass is forwarded only to the scheduled-task and SQL steps.
        /// </summary>
        protected void MigrateFilesAndSettings(Runbook runbook, PermissionUpdateTask task, bool firstPass, System.Threading.CancellationToken cancellationToken) {

            // profilesMigrated is true only when profile permissions are enabled and the mode is
            // AddAndRemove. It is passed to the file system step so that step knows whether
            // profiles were already handled.
            bool profilesMigrated = false;
            // windows profiles
            if (task.UpdateWindowsProfilePermissions) {
                // check for Migration type
                if (task.PermissionUpdateType == MigrationMode.AddAndRemove) {
                    // Profiles are changed only in AddAndRemove mode; any other mode logs a
                    // warning and skips them.
                    _policyHandler.Apply(task.PermissionUpdateType, _documentRepository, _runbookStore, Logger.ForSection("Windows Profiles"));
                    profilesMigrated = true;
                } else {
                    Logger.Warn("Not migrating Windows Profiles as runbook set to 'Only add permissions'");
                }

            }

            // filesystem
            if (task.UpdateFileSystemPermissions) {
                _eventPublisher.Publish(task.PermissionUpdateType, profilesMigrated, Logger.ForSection("File System"), _documentRepository, _runbookStore);
            }


            // user rights
            if (task.UpdateUserRightPermissions) {
                _stateWriter.ApplyApproval(task.PermissionUpdateType, _documentRepository, Logger.ForSection("User Rights"));
            }


            // scheduled tasks
            if (task.UpdateScheduledTaskPermissions) {
                // Here the leading flag is true, while the services-and-tasks pass calls the same
                // method with false. This gives scheduled tasks two distinct calls per pass round.
                _securityWriter.ApplyAccessRule(true, firstPass, runbook, task.PermissionUpdateType, _documentRepository, Logger.ForSection("Scheduled Tasks"));
            }

            // service users
            if (task.UpdateWindowsProfilePermissions) {
                // check for Migration type
                if (task.PermissionUpdateType == MigrationMode.AddAndRemove) {
                    // Runs under the same two conditions as the Apply call above, but after user
                    // rights and scheduled tasks have been processed.
                    _policyHandler.Notify(runbook, Logger);
                }
            }


            // filesystem shares
            if (task.UpdateFileSharePermissions) {
                _handler.Handle(task.PermissionUpdateType, _documentRepository, Logger.ForSection("File Shares"));
            }


            // printers
            if (task.UpdatePrintersPermissions) {
                _pollHandler.Poll(task.PermissionUpdateType, _documentRepository, Logger.ForSection("Printers"));
            }



            // remote locations
            if (task.UpdateRemoteFileSharePermissions) {
                // Called with false here, against true in MigrateRemoteShares. Remote locations
                // are therefore handled once on each side of the services/files split on every
                // pass.
                _packageSigner.SignPackage(
                    false,
                    task.PermissionUpdateType,
                    task.RemotePermissionsUsername,
                    task.RemotePermissionsPassword,
                    task.RemotePermissionsFileShares,
                    Logger.ForSection("Remote File Shares"),
                    _documentRepository,
                    _runbookStore
                );
            }

            // MS SQL Logons
            if (task.UpdateSqlServerPermissions) {
                // As with scheduled tasks, SQL logons get a true-flagged call here and a
                // false-flagged call in the services pass.
                _requestProcessor.ApplyPermissionUpdate(true, firstPass, runbook, task.PermissionUpdateType, _documentRepository, Logger.ForSection("MS SQL Logons"));
            }

        }

        /// <summary>
        /// Runs the categories tied to running processes: scheduled tasks, services, IIS and SQL
        /// logons. RunPhaseAsync calls it before any file or profile work.
        /// </summary>
        protected void MigrateServicesAndTasks(Runbook runbook, PermissionUpdateTask task, bool firstPass, System.Threading.CancellationToken cancellationToken) {

            // scheduled tasks
            if (task.UpdateScheduledTaskPermissions) {
                _securityWriter.ApplyAccessRule(false, firstPass, runbook, task.PermissionUpdateType, _documentRepository, Logger.ForSection("Scheduled Tasks"));
            }

            // service users
            if (task.UpdateServicesPermissions) {
                // check for Migration type
                if (task.PermissionUpdateType == MigrationMode.AddAndRemove) {
                    // Service accounts are changed only in AddAndRemove mode. firstPass is passed
                    // ahead of the repository, in a different argument order from the other
                    // collaborators.
                    _responseWriter.UpdateServicePermissions(firstPass, _documentRepository, runbook, Logger.ForSection("Service Users"));
                } else {
                    Logger.Warn("Not migrating Windows Services as runbook set to 'Only add permissions'");
                }
            }

            // IIS
            if (task.UpdateIisPermissions) {
                // The IIS step receives the runbook itself as well as the mode and repository.
                // _fileTransfer.Finish is called on the same collaborator at the end of
                // RunPhaseAsync.
                _fileTransfer.TransferFile(task.PermissionUpdateType, _documentRepository, runbook, Logger.ForSection("IIS"));
            }


            // MS SQL Logons
            if (task.UpdateSqlServerPermissions) {
                _requestProcessor.ApplyPermissionUpdate(false, firstPass, runbook, task.PermissionUpdateType, _documentRepository, Logger.ForSection("MS SQL Logons"));
            }
        }





    }
}
