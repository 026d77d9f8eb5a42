using System;
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
    internal class RunbookWorker : PhaseRunner<CommandPackagePhase>

    {
        private readonly IProgressSink userAccountService;
        private readonly IJobObserver runbookActionFactory;
        private readonly IPackageService runbookPhaseApiClient;
        private readonly IPhaseExecutor runbookApiClient;
        private readonly INextStep runbookStatusReporter;
        private readonly IAgentLifecycle agentInformationMonitor;
        private readonly IAsyncPhaseHandler notificationContextBuilder;
        private readonly IHashComputer taskScheduler;
        private readonly IDispatcher alternateCredentialsManager;
        private readonly IFileSigner applicationRestartStateManager;
        private readonly IStateWriter manualMigrationWorkflow;

        public RunbookWorker(
            IValueConverter logger,
            ISubmitter settingsProvider,
            IProgressSink userAccountService,
            IJobObserver runbookActionFactory,
            IPackageService runbookPhaseApiClient,
            IPhaseExecutor runbookApiClient,
            INextStep runbookStatusReporter,
            IAgentLifecycle agentInformationMonitor,
            IAsyncPhaseHandler notificationContextBuilder,
            IHashComputer taskScheduler,
            IDispatcher alternateCredentialsManager,
            IFileSigner applicationRestartStateManager,
            IStateWriter manualMigrationWorkflow) : base(logger, settingsProvider)
        {
            this.userAccountService = userAccountService;
            this.runbookActionFactory = runbookActionFactory;
            this.runbookPhaseApiClient = runbookPhaseApiClient;
            this.runbookApiClient = runbookApiClient;
            this.runbookStatusReporter = runbookStatusReporter;
            this.agentInformationMonitor = agentInformationMonitor;
            this.notificationContextBuilder = notificationContextBuilder;
            this.taskScheduler = taskScheduler;
            this.alternateCredentialsManager = alternateCredentialsManager;
            this.applicationRestartStateManager = applicationRestartStateManager;
            this.manualMigrationWorkflow = manualMigrationWorkflow;
        }

        protected override async Task<bool> RunPhaseAsync(
    Runbook runbook,
    CommandPackagePhase runbookPhase,
    CancellationToken stoppingToken)
        {
            if (MixedHolder09.Invoke(runbookPhase))
            {
                if (RunbookCompletionFlag.Invoke(runbook))
                {
                    agentInformationMonitor.Terminate();
                }
                runbookPhaseApiClient.ReportProgress(ChannelInfoHolder.Channel);
                Counter.GetLogger(this).ReportInfo("Completion phase skipped as runbook marked to not run it", Array.Empty<object>());
                return true;
            }

            if (!RegistrarSentinel.Invoke(runbookPhase))
            {
                CompleteRunbookPhase(runbook, runbookPhase);

                if (RunbookCompletionFlag.Invoke(runbook))
                {
                    agentInformationMonitor.Terminate();
                    return !PhaseContinuationFlag.Invoke(runbookPhase);
                }
            }

            if (PhaseContinuationFlag.Invoke(runbookPhase))
            {
                await runbookApiClient.StartPhaseAsync(
                    runbook,
                    runbookPhase.PhaseType,
                    Counter.GetLogger(this),
                    stoppingToken);
            }

            return true;
        }

        private void CompleteRunbookPhase(
    Runbook runbook,
    CommandPackagePhase runbookPhase)
        {
            FinalizeMigrationStep(runbook);

            ExecuteIf(runbook, StaticHolder90.Invoke(runbookPhase), () =>
            {
                notificationContextBuilder.ReportOutcome(
                    runbook,
                    MixedHolder12.Invoke(StaticHolder90.Invoke(runbookPhase)),
                    Counter.GetLogger(this));
            });

            if (!PackageFlag.Invoke(PackageAccessor.Invoke(runbookPhase)))
            {
                if (SessionTag.Invoke(PackageAccessor.Invoke(runbookPhase)) != null)
                {
                    taskScheduler.Compute(
                        SessionTag.Invoke(PackageAccessor.Invoke(runbookPhase)),
                        CacheSentinel.Invoke(runbookPhase),
                        Counter.GetLogger(this).WithName("Command Package (" + PackageNameAccessor.Invoke(runbookPhase) + ")"));
                    PackageAccessor.Invoke(runbookPhase).Clear();
                    runbook.NotifySaved();
                }
            }

            FinalizeDomainJoin(runbook);

            runbookActionFactory.OnJobCompleted(runbook, Counter.GetLogger(this));
            runbookPhaseApiClient.ReportProgress(ChannelInfoHolder.Channel);
            StaticHolder18.Invoke(runbookPhase, true);
            runbook.NotifySaved();
        }

        private void FinalizeMigrationStep(Runbook
        runbook)
        {
            var medAction = runbook.GetPhase<MigrationStep>();

            if (medAction == null)
            {
                return;
            }

            if (Dispatcher.Invoke(medAction) != ImageFormat.None)
            {
                alternateCredentialsManager.Dispatch(runbook, Counter.GetLogger(this));
                ReportHolder.Invoke(runbook, true);
            }

            if (ServerSentinel.Invoke(medAction) > 0)
            {
                if (HashReader.Invoke(medAction) != null)
                {
                    Counter.GetLogger(this).ReportInfo(
                        "Delaying removal of fallback account by {0} days",
                        new object[] { ServerSentinel.Invoke(medAction) });
                }
            }
            else
            {
                applicationRestartStateManager.RemoveSignature(HashReader.Invoke(medAction), Counter.GetLogger(this));
            }

            if (EndpointHolder.Invoke(medAction))
            {
                userAccountService.Advance(Counter.GetLogger(this));
            }

            if (StaticHolder64.Invoke(MixedHolder11.Invoke(medAction)))
            {
                manualMigrationWorkflow.Complete(runbook, Counter.GetLogger(this));
            }
        }

        private void FinalizeDomainJoin(Runbook runbook)
        {
            var joinPhase = runbook.GetPhase<DomainJoinRunbook2>();

            if (joinPhase != null)
            {
                if (DirectoryTypeAccessor.Invoke(joinPhase) != DirectoryJoinType.None)
                {
                    userAccountService.Complete(Counter.GetLogger(this));
                    runbookStatusReporter.ClearLastLoggedOnUser(Counter.GetLogger(this));
                }
            }
        }
    }
}
