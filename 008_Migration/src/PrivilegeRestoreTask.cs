using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Migration {
    internal class PrivilegeRestoreTask : PhaseRunner<PermissionUpdateTask> {
        // This Runbook Action is a slimmed down migration used for recovery purposes
        // It will attempt to perform some basic actions required to recover a server to defaults.
        // e.g. it will attempt to set correct user rights, scheduled tasks, service users and file system permissions


        private readonly IDocumentRepository _documentRepository;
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

        protected override Task<bool> RunPhaseAsync(Runbook runbook, PermissionUpdateTask task, System.Threading.CancellationToken cancellationToken) {

            if (StaticHolder43.Get(task) == MigrationMode.DoNotUpdate) {
                return Task.FromResult(true);
            }

            _documentRepository.Store(runbook, TaskLog.GetLogger(this));
            _runbookStore.Remove(ChannelSentinel.Get(task));

            CreateAppxRestoreRecord(runbook, task);

            TaskLog.GetLogger(this).Info("Acquiring privileges");

            var processHandle = Process.GetCurrentProcess().Handle;
            var takeOwnershipAdjusted = PrivilegeHelper.AdjustPrivilege(processHandle, "SeTakeOwnershipPrivilege", false);
            var backupAdjusted = PrivilegeHelper.AdjustPrivilege(processHandle, "SeBackupPrivilege", false);
            var restoreAdjusted = PrivilegeHelper.AdjustPrivilege(processHandle, "SeRestorePrivilege", false);

            MigrateServicesAndTasks(runbook, task, true, cancellationToken);

            if (_documentRepository.Remove(runbook, TaskLog.GetLogger(this))) {
                // run this again in case something from the first pass was wrong.
                MigrateServicesAndTasks(runbook, task, false, cancellationToken);
            }

            MigrateRemoteShares(runbook, task, cancellationToken);


            _documentRepository.Contains(runbook, TaskLog.GetLogger(this));

            MigrateFilesAndSettings(runbook, task, true, cancellationToken);

            if (_documentRepository.Contains(runbook, TaskLog.GetLogger(this))) {
                // run this again in case something from the first pass was wrong.
                MigrateFilesAndSettings(runbook, task, false, cancellationToken);
            }


            if (Broker.Get(task)) {
                // restore profile local group members
                _recordWriter.WriteRecordBatch(runbook, StaticHolder43.Get(task), TaskLog.GetLogger(this).ForSection("Restore Local Group Members"));
            }

            var ud = PrivilegeHelper.AdjustPrivilege(processHandle, "SeTakeOwnershipPrivilege", true);
            ud = PrivilegeHelper.AdjustPrivilege(processHandle, "SeBackupPrivilege", true);
            ud = PrivilegeHelper.AdjustPrivilege(processHandle, "SeRestorePrivilege", true);
            _responseWriter.CompleteUpdates(runbook, TaskLog.GetLogger(this));


            _fileTransfer.Finish(runbook, TaskLog.GetLogger(this));


            ArgumentHolder.Get(task, KeyMaterial.Key);
            _eventSink.OnStopped(runbook, TaskLog.GetLogger(this));

            return Task.FromResult(true);
        }

        private void CreateAppxRestoreRecord(Runbook runbook, PermissionUpdateTask task) {

            DomainJoinRunbook2? domainJoinPhase = runbook.GetPhase<DomainJoinRunbook2>();
            if (domainJoinPhase != null) {
                if (RegionHolder.Get(domainJoinPhase)) {


                    if (ScanOptions.Get(task)) {
                        //add restore ability
                        string commandLine = $"\"{Environment.ProcessPath}\" -appx \"{GuidConverter.Get(runbook)}\"";
                        _phaseHandler.Handle(runbook, ActiveSetupConstants.LogLevel.Information, commandLine, TaskLog.GetLogger(this));
                        TaskLog.GetLogger(this).Info("Created Active Setup record to restore AppX Applications");
                    }
                }
            }

        }

        protected void MigrateRemoteShares(Runbook runbook, PermissionUpdateTask task, System.Threading.CancellationToken cancellationToken) {

            if (RemoteShareCheck.Get(task)) {
                _packageSigner.SignPackage(
                    true,
                    StaticHolder43.Get(task),
                    MixedHolder05.Get(task),
                    WaitHolder.Get(task),
                    StaticHolder34.Get(task),
                    TaskLog.GetLogger(this).ForSection("Remote File Shares"),
                    _documentRepository,
                    _runbookStore
                );
            }
        }
        protected void MigrateFilesAndSettings(Runbook runbook, PermissionUpdateTask task, bool firstPass, System.Threading.CancellationToken cancellationToken) {

            bool profilesMigrated = false;
            // windows profiles
            if (ScanOptions.Get(task)) {
                // check for Migration type
                if (StaticHolder43.Get(task) == MigrationMode.Migrate) {
                    _policyHandler.Apply(StaticHolder43.Get(task), _documentRepository, _runbookStore, TaskLog.GetLogger(this).ForSection("Windows Profiles"));
                    profilesMigrated = true;
                } else {
                    TaskLog.GetLogger(this).Warn("Not migrating Windows Profiles as runbook set to 'Only add permissions'");
                }

            }

            // filesystem
            if (ModeSentinel.Get(task)) {
                _eventPublisher.Publish(StaticHolder43.Get(task), profilesMigrated, TaskLog.GetLogger(this).ForSection("File System"), _documentRepository, _runbookStore);
            }


            // user rights
            if (UserRightsCheck.Get(task)) {
                _stateWriter.ApplyApproval(StaticHolder43.Get(task), _documentRepository, TaskLog.GetLogger(this).ForSection("User Rights"));
            }


            // scheduled tasks
            if (HostHolder.Get(task)) {
                _securityWriter.ApplyAccessRule(true, firstPass, runbook, StaticHolder43.Get(task), _documentRepository, TaskLog.GetLogger(this).ForSection("Scheduled Tasks"));
            }

            // service users
            if (ScanOptions.Get(task)) {
                // check for Migration type
                if (StaticHolder43.Get(task) == MigrationMode.Migrate) {
                    _policyHandler.Notify(runbook, TaskLog.GetLogger(this));
                }
            }


            // filesystem shares
            if (FormatHolder.Get(task)) {
                _handler.Handle(StaticHolder43.Get(task), _documentRepository, TaskLog.GetLogger(this).ForSection("File Shares"));
            }


            // printers
            if (PrinterCheck.Get(task)) {
                _pollHandler.Poll(StaticHolder43.Get(task), _documentRepository, TaskLog.GetLogger(this).ForSection("Printers"));
            }



            // remote locations
            if (RemoteShareCheck.Get(task)) {
                _packageSigner.SignPackage(
                    false,
                    StaticHolder43.Get(task),
                    MixedHolder05.Get(task),
                    WaitHolder.Get(task),
                    StaticHolder34.Get(task),
                    TaskLog.GetLogger(this).ForSection("Remote File Shares"),
                    _documentRepository,
                    _runbookStore
                );
            }

            // MS SQL Logons
            if (SqlLogonCheck.Get(task)) {
                _requestProcessor.ApplyPermissionUpdate(true, firstPass, runbook, StaticHolder43.Get(task), _documentRepository, TaskLog.GetLogger(this).ForSection("MS SQL Logons"));
            }

        }

        protected void MigrateServicesAndTasks(Runbook runbook, PermissionUpdateTask task, bool firstPass, System.Threading.CancellationToken cancellationToken) {

            // scheduled tasks
            if (HostHolder.Get(task)) {
                _securityWriter.ApplyAccessRule(false, firstPass, runbook, StaticHolder43.Get(task), _documentRepository, TaskLog.GetLogger(this).ForSection("Scheduled Tasks"));
            }

            // service users
            if (LocaleSentinel.Get(task)) {
                // check for Migration type
                if (StaticHolder43.Get(task) == MigrationMode.Migrate) {
                    _responseWriter.UpdateServicePermissions(firstPass, _documentRepository, runbook, TaskLog.GetLogger(this).ForSection("Service Users"));
                } else {
                    TaskLog.GetLogger(this).Warn("Not migrating Windows Services as runbook set to 'Only add permissions'");
                }
            }

            // IIS
            if (ExtensionSentinel.Get(task)) {
                _fileTransfer.TransferFile(StaticHolder43.Get(task), _documentRepository, runbook, TaskLog.GetLogger(this).ForSection("IIS"));
            }


            // MS SQL Logons
            if (SqlLogonCheck.Get(task)) {
                _requestProcessor.ApplyPermissionUpdate(false, firstPass, runbook, StaticHolder43.Get(task), _documentRepository, TaskLog.GetLogger(this).ForSection("MS SQL Logons"));
            }
        }





    }
}
