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
            await runbook.RunAsync(StaticHolder36.Resolve(this));
            NotifyPermissionUpdate(runbook);
            if (DeletionDelayReader.Invoke(runbookPhase))
            {
                PolicyHolder.Resolve(this).LogInformation("Startup phase skipped as runbook marked to not run it");
                return true;
            }
            if (!KeyTag.Invoke(runbook))
            {
                dispatcher.Send(Dispatcher.Invoke(runbookPhase), PhaseKindAlt.Invoke(runbookPhase), StaticHolder53.Invoke(runbookPhase), runbook, PolicyHolder.Resolve(this));
                jobObserver.OnJobQueued(runbook, PolicyHolder.Resolve(this));
                ExecuteIf(runbook, StaticHolder10.Invoke(runbookPhase), () => jobObserver.OnJobFailed(runbook, PolicyHolder.Resolve(this)));
            }
            if (!MixedHolder13.Invoke(runbookPhase))
            {
                bool verified = fileSigner.VerifySignature(HashReader.Invoke(runbookPhase), StaticHolder07.Invoke(runbookPhase), PolicyHolder.Resolve(this));
                PhaseFlagSetter.Invoke(runbookPhase, true);
                MixedHolder04.Invoke(runbookPhase, KeyMaterial.Key);
                if (verified)
                {
                    InstanceHolder40.Invoke(runbookPhase, DateTimeOffset.Now);
                }
                else
                {
                    ResolverSentinel.Invoke(runbookPhase, LabelText.Label);
                }
                runbook.NotifySaved();
            }
            WriteState(runbook, runbookPhase);
            ReportDomainJoinProgress(runbook, runbookPhase);
            ValidateDomainJoin(runbook);
            if (HandlerSentinel.Invoke(runbookPhase) != null)
            {
                hashComputer.Compute(HandlerSentinel.Invoke(runbookPhase), StaticHolder26.Invoke(runbookPhase), PolicyHolder.Resolve(this).WithPrefix(StringConcatenator3.Concatenate("Command Package (", PackageNameSource.Invoke(runbookPhase), ")")));
            }
            return true;
        }

        private void NotifyPermissionUpdate(Runbook runbook)
        {
            PermissionUpdateTask task = runbook.GetPhase<PermissionUpdateTask>();
            if (task != null && task.IsComplete && ScanOptions.Invoke(task))
            {
                eventSink.OnStarted(runbook, PolicyHolder.Resolve(this));
            }
        }

        private void ReportDomainJoinProgress(Runbook runbook, MigrationStep runbookPhase)
        {
            DomainJoinRunbook2 domainJoin = runbook.GetPhase<DomainJoinRunbook2>();
            if (domainJoin != null && DirectoryTypeAccessor.Invoke(domainJoin) != DirectoryJoinType.None)
            {
                progressSink.Begin(PolicyHolder.Resolve(this));
                StepFlagSetter.Invoke(runbookPhase, true);
            }
        }

        private void ValidateDomainJoin(Runbook runbook)
        {
            DomainJoinRunbook2 domainJoin = runbook.GetPhase<DomainJoinRunbook2>();
            if (domainJoin != null && (DirectoryTypeAccessor.Invoke(domainJoin) != DirectoryJoinType.None || PathSentinel.Invoke(MixedHolder02.Invoke(domainJoin)) != DirectoryType.None))
            {
                requestValidator.Apply(PolicyHolder.Resolve(this));
            }
        }

        private void WriteState(Runbook runbook, MigrationStep runbookPhase)
        {
            ExecuteIf(runbook, MixedHolder11.Invoke(runbookPhase), () => stateWriter.Begin(runbook, PolicyHolder.Resolve(this)));
        }
    }
}
