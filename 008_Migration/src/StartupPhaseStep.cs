/*
 * Runs the startup phase of a migration runbook as a fixed sequence of calls on injected
 * collaborators. The runbook run and the permission-update event both come before the SkipRunning
 * check, so they happen even when the phase is skipped. Non-silent runbooks then dispatch the
 * in-progress image and the queue notifications. A one-time fallback account check follows, which
 * changes the phase and calls NotifySaved. State writing, domain-join progress, validation and
 * command-package hashing then run in that order, and every return path reports success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Migration
{
    internal class StartupPhaseStep : PhaseRunner<MigrationStep>
    {
        private readonly IProgressSink progressSink;
        private readonly IJobObserver jobObserver;
        private readonly IHashComputer hashComputer;
        private readonly IFileSigner fileSigner;
        private readonly IDispatcher dispatcher;
        private readonly IEventSink3 eventSink;
        private readonly IRequestValidator requestValidator;
        private readonly IStateWriter stateWriter;

        public StartupPhaseStep(
            IValueConverter converter,
            ISubmitter submitter,
            IProgressSink progressSink,
            IJobObserver jobObserver,
            IHashComputer hashComputer,
            IFileSigner fileSigner,
            IDispatcher dispatcher,
            IEventSink3 eventSink,
            IRequestValidator requestValidator,
            IStateWriter stateWriter)
            : base(converter, submitter)
        {
            this.progressSink = progressSink;
            this.jobObserver = jobObserver;
            this.hashComputer = hashComputer;
            this.fileSigner = fileSigner;
            this.dispatcher = dispatcher;
            this.eventSink = eventSink;
            this.requestValidator = requestValidator;
            this.stateWriter = stateWriter;
        }

        protected override async Task<bool> RunPhaseAsync(Runbook runbook, MigrationStep runbookPhase, CancellationToken cancellationToken)
        {
            await runbook.RunAsync(ProgressReporter);
            NotifyPermissionUpdate(runbook);
            // Returning here skips dispatch, account handling, state writing and hashing, but not
            // the two calls above.
            if (runbookPhase.SkipRunning)
            {
                Logger.LogInformation("Startup phase skipped as runbook marked to not run it");
                return true;
            }
            if (!runbook.IsSilent)
            {
                dispatcher.Send(runbookPhase.MigrationInProgressImageType, runbookPhase.MigrationInProgressImageFileName, runbookPhase.MigrationInProgressImageFile, runbook, Logger);
                jobObserver.OnJobQueued(runbook, Logger);
                ExecuteIf(runbook, runbookPhase.SetLegalNotice, () => jobObserver.OnJobFailed(runbook, Logger));
            }
            // HasCreatedFallbackAccount is set true below whatever the verification result, so
            // later runs on this phase object skip this block.
            if (!runbookPhase.HasCreatedFallbackAccount)
            {
                bool verified = fileSigner.VerifySignature(runbookPhase.FallbackAccountUserName, runbookPhase.FallbackAccountPassword, Logger);
                runbookPhase.HasCreatedFallbackAccount = true;
                // The supplied password has already been used for verification, so the field is
                // overwritten before NotifySaved is called.
                runbookPhase.FallbackAccountPassword = KeyMaterial.Key;
                if (verified)
                {
                    // Only a successful verification records a creation time; a failed one
                    // replaces the user name instead.
                    runbookPhase.FallbackUserCreatedTime = DateTimeOffset.Now;
                }
                else
                {
                    runbookPhase.FallbackAccountUserName = LabelText.Label;
                }
                // Called once, after the fallback fields have changed in either branch.
                runbook.NotifySaved();
            }
            WriteState(runbook, runbookPhase);
            ReportDomainJoinProgress(runbook, runbookPhase);
            ValidateDomainJoin(runbook);
            // Hashing is skipped when no command package is attached, and the logger is named
            // after the package file.
            if (runbookPhase.CommandPackage != null)
            {
                hashComputer.Compute(runbookPhase.CommandPackage, runbookPhase.CommandPackageHash, Logger.WithName("Command Package (" + runbookPhase.CommandPackageFileName + ")"));
            }
            return true;
        }

        private void NotifyPermissionUpdate(Runbook runbook)
        {
            PermissionUpdateTask task = runbook.GetPhase<PermissionUpdateTask>();
            // All three conditions must hold; a runbook without this phase raises no event.
            if (task != null && task.IsComplete && task.UpdateServicesPermissions)
            {
                eventSink.OnStarted(runbook, Logger);
            }
        }

        private void ReportDomainJoinProgress(Runbook runbook, MigrationStep runbookPhase)
        {
            DomainJoinRunbook2 domainJoin = runbook.GetPhase<DomainJoinRunbook2>();
            // Sets DisabledBitlocker only when a join target is set; a missing phase or
            // DirectoryJoinType.None leaves it unchanged.
            if (domainJoin != null && domainJoin.DirectoryTypeToJoinTo != DirectoryJoinType.None)
            {
                progressSink.Begin(Logger);
                runbookPhase.DisabledBitlocker = true;
            }
        }

        private void ValidateDomainJoin(Runbook runbook)
        {
            DomainJoinRunbook2 domainJoin = runbook.GetPhase<DomainJoinRunbook2>();
            // Unlike ReportDomainJoinProgress, this also triggers when only a directory to remove
            // from is set.
            if (domainJoin != null && (domainJoin.DirectoryTypeToJoinTo != DirectoryJoinType.None || domainJoin.DirectoryTypeToRemoveFrom.Value != DirectoryType.None))
            {
                requestValidator.Apply(Logger);
            }
        }

        private void WriteState(Runbook runbook, MigrationStep runbookPhase)
        {
            // Passes the PreventLogin flag and the stateWriter.Begin callback to the base
            // ExecuteIf.
            ExecuteIf(runbook, runbookPhase.PreventLogin, () => stateWriter.Begin(runbook, Logger));
        }
    }
}
