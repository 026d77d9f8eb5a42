/*
 * Runs the completion step of a runbook's command-package phase and uses the boolean result of
 * RunPhaseAsync to report how the step ended. RunPhaseAsync checks flags on the phase in order: a
 * completion that already ran ends the call early, a phase not yet run goes through
 * CompleteRunbookPhase, and an uninstall request starts a further phase through the phase
 * executor. CompleteRunbookPhase runs FinalizeMigrationStep, an optional proxy setting, a one-time
 * command package step and FinalizeDomainJoin, then marks the phase done and saves. The runbook's
 * IsRestartRequired flag is shared state: FinalizeMigrationStep can set it, and RunPhaseAsync
 * reads it right afterwards to call Terminate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
    internal class RunbookWorker : PhaseRunner<CommandPackagePhase>

    {
        /// <summary>
        /// All eleven collaborators are set once in the constructor; their field names do not match
        /// their interface types, so check the type when tracing a call.
        /// </summary>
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

        /// <summary>
        /// Returns false only when a restart is needed right after completion and an uninstall is
        /// also requested, in which case the uninstall phase is not started here.
        /// </summary>
        protected override async Task<bool> RunPhaseAsync(
    Runbook runbook,
    CommandPackagePhase runbookPhase,
    CancellationToken stoppingToken)
        {
            // A completed phase only repeats the restart termination and the null progress report,
            // then returns true without looking at SkipRunning or ShouldUninstall.
            if (runbookPhase.IsInitialCompletionExecutionDone)
            {
                if (runbook.IsRestartRequired)
                {
                    agentInformationMonitor.Terminate();
                }
                runbookPhaseApiClient.ReportProgress(null);
                Logger.ReportInfo("Completion phase skipped as runbook marked to not run it", Array.Empty<object>());
                return true;
            }

            // SkipRunning is set at the end of CompleteRunbookPhase, so a later call skips
            // completion and goes straight to the uninstall check.
            if (!runbookPhase.SkipRunning)
            {
                CompleteRunbookPhase(runbook, runbookPhase);

                // This flag is read after completion because FinalizeMigrationStep may have just
                // set it; for example, restart and ShouldUninstall both true gives false and skips
                // the uninstall start below.
                if (runbook.IsRestartRequired)
                {
                    agentInformationMonitor.Terminate();
                    return !runbookPhase.ShouldUninstall;
                }
            }

            if (runbookPhase.ShouldUninstall)
            {
                await runbookApiClient.StartPhaseAsync(
                    runbook,
                    runbookPhase.PhaseType,
                    Logger,
                    stoppingToken);
            }

            return true;
        }

        private void CompleteRunbookPhase(
    Runbook runbook,
    CommandPackagePhase runbookPhase)
        {
            FinalizeMigrationStep(runbook);

            ExecuteIf(runbook, runbookPhase.SetProxyAutoDetect, () =>
            {
                notificationContextBuilder.ReportOutcome(
                    runbook,
                    runbookPhase.SetProxyAutoDetect.Value,
                    Logger);
            });

            // The package is computed at most once: MarkCompleted followed by NotifySaved records
            // it, so a later pass skips it, while a null Value leaves it marked not completed.
            if (!runbookPhase.CommandPackage.IsCompleted)
            {
                if (runbookPhase.CommandPackage.Value != null)
                {
                    taskScheduler.Compute(
                        runbookPhase.CommandPackage.Value,
                        runbookPhase.CommandPackageHash,
                        Logger.WithName("Command Package (" + runbookPhase.CommandPackageFileName + ")"));
                    runbookPhase.CommandPackage.MarkCompleted();
                    runbook.NotifySaved();
                }
            }

            FinalizeDomainJoin(runbook);

            // SkipRunning and the save come last, so the phase is marked done only after every
            // step above has returned without throwing.
            runbookActionFactory.OnJobCompleted(runbook, Logger);
            runbookPhaseApiClient.ReportProgress(null);
            runbookPhase.SkipRunning = true;
            runbook.NotifySaved();
        }

        private void FinalizeMigrationStep(Runbook
        runbook)
        {
            // With no migration step in the runbook, none of the cleanup below runs.
            var medAction = runbook.GetPhase<MigrationStep>();

            if (medAction == null)
            {
                return;
            }

            // Any image format other than None calls the dispatcher and requests a restart, which
            // RunPhaseAsync acts on.
            if (medAction.MigrationInProgressImageType != ImageFormat.None)
            {
                alternateCredentialsManager.Dispatch(runbook, Logger);
                runbook.IsRestartRequired = true;
            }

            // A positive delay only logs, and only when a fallback user name exists; zero or a
            // negative value calls RemoveSignature with the user name even when it is null.
            if (medAction.FallbackAccountDeletionDelayInDays > 0)
            {
                if (medAction.FallbackAccountUserName != null)
                {
                    Logger.ReportInfo(
                        "Delaying removal of fallback account by {0} days",
                        new object[] { medAction.FallbackAccountDeletionDelayInDays });
                }
            }
            else
            {
                applicationRestartStateManager.RemoveSignature(medAction.FallbackAccountUserName, Logger);
            }

            if (medAction.DisabledBitlocker)
            {
                userAccountService.Advance(Logger);
            }

            if (medAction.PreventLogin.IsCompleted)
            {
                manualMigrationWorkflow.Complete(runbook, Logger);
            }
        }

        private void FinalizeDomainJoin(Runbook runbook)
        {
            var joinPhase = runbook.GetPhase<DomainJoinRunbook2>();

            if (joinPhase != null)
            {
                // The two calls run only for a join target other than None; a missing join phase
                // does nothing.
                if (joinPhase.DirectoryTypeToJoinTo != DirectoryJoinType.None)
                {
                    userAccountService.Complete(Logger);
                    runbookStatusReporter.ClearLastLoggedOnUser(Logger);
                }
            }
        }
    }
}
