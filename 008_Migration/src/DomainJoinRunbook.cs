/*
 * Runs the domain join phase of a migration runbook as a series of steps that can span several
 * agent runs. Most steps check a flag on the DomainJoinRunbook2 phase, do their work, set the flag
 * and call runbook.NotifySaved(), so a later run skips what is already done. RunPhaseAsync sets
 * the order: cache credentials, an optional Azure readiness check, cleanup steps, leaving the old
 * directory, renaming, joining, then verifying the join type. Steps that leave or join a directory
 * call _agentLifecycle.Terminate() and return false, which ends the current run. A failed
 * verification marks the phase for retry, and PrepareDomainJoinAsync acts on that at the start of
 * the next run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;

namespace Migration
{
    /// <summary>
    /// Holds only service dependencies; progress state lives on the runbook and phase objects
    /// passed in, except _deviceRenamed, which lasts only for this instance.
    /// </summary>
    class DomainJoinRunbook : PhaseRunner<DomainJoinRunbook2>
    {
        readonly IValueInspector _valueInspector;
        readonly IRecordWriter _recordWriter;
        readonly IProcessor _processor;
        readonly IAgentLifecycle _agentLifecycle;
        readonly IDeployGate _deployGate;
        readonly IPageHandler _pageHandler;
        readonly DeviceActionBase _deviceAction;
        readonly IPackageValidator _packageValidator;
        readonly IEventSink _eventSink;
        readonly IEventSink2 _eventSink2;
        readonly IRetryPolicy _retryPolicy;
        /// <summary>
        /// Set when the rename runs in this instance and passed to the Active Directory join call;
        /// it is not saved with the runbook, so it is false in a run that skipped the rename.
        /// </summary>
        bool _deviceRenamed;
        /// <summary>
        /// How long VerifyDomainJoinAsync waits before its single recheck for Azure targets; two
        /// minutes unless changed through AzureWaitTime.
        /// </summary>
        TimeSpan _azureWaitTime = TimeSpan.FromMinutes(2d);
        /// <summary>
        /// Passes the converter and submitter to the base and stores the rest by tuple assignment,
        /// so the two tuples must list fields and parameters in the same order.
        /// </summary>
        public DomainJoinRunbook (IValueConverter valueConverter, ISubmitter submitter, IValueInspector valueInspector, IRecordWriter recordWriter, IProcessor processor, IAgentLifecycle agentLifecycle, IDeployGate deployGate, IPageHandler pageHandler, DeviceActionBase deviceAction, IPackageValidator packageValidator, IEventSink eventSink, IEventSink2 eventSink2, IRetryPolicy retryPolicy) : base (valueConverter, submitter) => (_valueInspector, _recordWriter, _processor, _agentLifecycle, _deployGate, _pageHandler, _deviceAction, _packageValidator, _eventSink, _eventSink2, _retryPolicy) = (valueInspector, recordWriter, processor, agentLifecycle, deployGate, pageHandler, deviceAction, packageValidator, eventSink, eventSink2, retryPolicy);
        internal TimeSpan AzureWaitTime
        {
            get => _azureWaitTime;
            set => _azureWaitTime = value;
        }
        protected async override Task<bool> RunPhaseAsync(Runbook runbook, DomainJoinRunbook2 runbookPhase, CancellationToken stoppingToken)
        {
            // A false result from a failed credential page stops the phase before any device
            // change.
            if (!await CacheCredentialsAsync(runbook, runbookPhase, stoppingToken))
                return false;
            // The package policy check runs only for Azure AD targets, and its flag is saved only
            // on success, so a failed check repeats on the next run.
            if (!runbookPhase.HasDoneInitialValidation && runbookPhase.DirectoryTypeToJoinTo == DirectoryJoinType.AzureAD)
            {
                if (await _packageValidator.ValidatePackagePolicyAsync(runbook, runbookPhase, runbook.TargetEntraTenantId, runbook.TargetDomain, runbookPhase.ShouldEnrollInIntune, Logger))
                {
                    runbookPhase.HasDoneInitialValidation = true;
                    runbook.NotifySaved();
                }
                else
                {
                    runbook.Status = RunbookStatus.Failed;
                    runbook.NotifySaved();
                    // Failure is reported for this phase and, with a null phase, for the whole
                    // runbook; then the reporter check and the log session job are awaited before
                    // returning.
                    ProgressReporter.Submit(runbook, runbookPhase.PhaseType, RunbookStatus.Failed, "Domain join readiness check failed");
                    ProgressReporter.Submit(runbook, null, RunbookStatus.Failed, "Domain join readiness check failed");
                    await ProgressReporter.CheckAsync();
                    await Logger.Session.RunJobAsync();
                    return false;
                }
            }
            // RemoveAutopilotInfo, ResetWindowsHello, PrepareOfflineJoin and ApplyPermissionUpdate
            // each check a saved flag, so their work happens once across runs;
            // PrepareDomainJoinAsync acts only after an earlier failed verification.
            RemoveAutopilotInfo(runbook, runbookPhase);
            ResetWindowsHello(runbook, runbookPhase);
            await PrepareDomainJoinAsync(runbook, runbookPhase, stoppingToken);
            PrepareOfflineJoin(runbook, runbookPhase);
            ApplyPermissionUpdate(runbook, runbookPhase);
            // LeaveDirectory returns false after leaving, which ends this run; once its step is
            // marked completed, this check is skipped on later runs.
            if (!runbookPhase.DirectoryTypeToRemoveFrom.IsCompleted && !LeaveDirectory(runbook, runbookPhase))
                return false;
            // The rename must come before JoinDomainAsync because the flag it sets is passed into
            // the Active Directory join.
            ExecuteIf<string>(runbook, runbookPhase.ComputerNewNameFormat, () =>
            {
                _deviceAction.Rename(runbookPhase.ComputerNewNameFormat.Value, Logger);
                _deviceRenamed = true;
            });
            // JoinDomainAsync returns false whenever it attempted a join in this run, so
            // verification only runs on a later pass with nothing left to attempt.
            if (!await JoinDomainAsync(runbook, runbookPhase))
                return false;
            // For Azure targets, verification may wait AzureWaitTime and check once more before
            // failing.
            if (!await VerifyDomainJoinAsync(runbookPhase, stoppingToken))
            {
                await HandleJoinFailureAsync(runbook, runbookPhase);
                return false;
            }
            CompleteDomainJoin(runbook, runbookPhase);
            return true;
        }

        async Task HandleJoinFailureAsync(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            runbookPhase.IsInitalReboot = true;
            // Setting RetryWithReboots makes PrepareDomainJoinAsync recheck the join on the next
            // run and reset the leave and join steps if the device still does not match.
            runbookPhase.RetryWithReboots = true;
            // FailCount is raised before DelayBeforeRebootAsync reads it, so the pass that brings
            // the count to 3 is the first one that waits.
            runbookPhase.FailCount = runbookPhase.FailCount + 1;
            runbook.Status = RunbookStatus.Failed;
            runbook.NotifySaved();
            ProgressReporter.Submit(runbook, runbookPhase.PhaseType, RunbookStatus.Failed, "Did not domain join to expected types");
            ProgressReporter.Submit(runbook, null, RunbookStatus.Failed, "Did not domain join to expected types");
            await ProgressReporter.CheckAsync();
            await Logger.Session.RunJobAsync();
            await DelayBeforeRebootAsync(runbookPhase);
            _agentLifecycle.Terminate();
        }
        /// <summary>
        /// Waits five minutes only when FailCount is above 2 and the target is not yet joined: with
        /// FailCount 3 and HasJoinedTarget false it waits, with FailCount 2 it returns at once. The
        /// delay takes no cancellation token.
        /// </summary>
        async Task DelayBeforeRebootAsync(DomainJoinRunbook2 runbookPhase)
        {
            if (runbookPhase.FailCount > 2 && !runbookPhase.HasJoinedTarget)
            {
                Logger.ReportWarning($"Has failed {runbookPhase.FailCount} times. Waiting {5} minutes before triggering reboot.");
                await Task.Delay(TimeSpan.FromMinutes(5d));
            }
        }
        /// <summary>
        /// Runs after the join is verified. It resets the deploy gate when PrepareOfflineJoin
        /// initialized it, replaces the stored join password, enrollment token and package user
        /// with KeyMaterial.Key, and for Azure AD or Active Directory targets notifies _eventSink2
        /// and calls _retryPolicy.Retry.
        /// </summary>
        void CompleteDomainJoin(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            if (runbookPhase.AreCredentialsCached)
            {
                _deployGate.Reset(Logger);
            }
            runbookPhase.AdDomainJoinPassword = KeyMaterial.Key;
            runbookPhase.EntraIdBulkEnrollmentToken = KeyMaterial.Key;
            runbookPhase.EntraIdBulkEnrollmentPackageUser = KeyMaterial.Key;
            if (runbookPhase.DirectoryTypeToJoinTo == DirectoryJoinType.AzureAD || runbookPhase.DirectoryTypeToJoinTo == DirectoryJoinType.ActiveDirectory)
            {
                _eventSink2.OnEvent(Logger);
                _retryPolicy.Retry(runbook, Logger);
            }
        }
        /// <summary>
        /// Initializes the deploy gate once for offline Active Directory joins;
        /// AreCredentialsCached records this so CompleteDomainJoin knows to reset it.
        /// </summary>
        void PrepareOfflineJoin(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            if (runbookPhase.DirectoryTypeToJoinTo == DirectoryJoinType.ActiveDirectory)
            {
                if (runbookPhase.OfflineDomainJoin.Value)
                {
                    if (!runbookPhase.AreCredentialsCached)
                    {
                        _deployGate.Initialize(Logger);
                        runbookPhase.AreCredentialsCached = true;
                        runbook.NotifySaved();
                    }
                }
            }
        }
        /// <summary>
        /// Calls _eventSink.Emit once, and only when a target directory is set and the runbook has
        /// a PermissionUpdateTask that updates profile permissions with a mode other than
        /// DoNotUpdate; HasBackedupAppXApplications marks it done. Without such a task, the checks
        /// repeat on each run and do nothing.
        /// </summary>
        void ApplyPermissionUpdate(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            if (runbookPhase.DirectoryTypeToJoinTo != DirectoryJoinType.None)
            {
                if (!runbookPhase.HasBackedupAppXApplications)
                {
                    if (runbook.GetPhase<PermissionUpdateTask>() is{} permissionTask)
                    {
                        if (permissionTask.UpdateWindowsProfilePermissions)
                        {
                            if (permissionTask.PermissionUpdateType != MigrationMode.DoNotUpdate)
                            {
                                _eventSink.Emit(runbook, Logger);
                                runbookPhase.HasBackedupAppXApplications = true;
                                runbook.NotifySaved();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when caching is not requested or is already completed. Otherwise it returns
        /// the page handler's result and marks the step completed only on success, so a failure is
        /// retried on the next run.
        /// </summary>
        async Task<bool> CacheCredentialsAsync(Runbook runbook, DomainJoinRunbook2 runbookPhase, CancellationToken stoppingToken)
        {
            if (runbookPhase.CacheUserCredentials.Value && !runbookPhase.CacheUserCredentials.IsCompleted)
            {
                bool cached = await _pageHandler.HandlePageAsync(runbook, Logger.WithName("Cache User Credentials"), stoppingToken);
                if (cached)
                {
                    runbookPhase.CacheUserCredentials.MarkCompleted();
                    runbook.NotifySaved();
                }
                return cached;
            }
            return true;
        }

        /// <summary>
        /// Skipped for Azure AD targets; for any other target, including None, it calls Notify once
        /// with the Azure tenant name and id and records this in IsAutoPilotInfoRemoved.
        /// </summary>
        void RemoveAutopilotInfo(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            if (!runbookPhase.IsAutoPilotInfoRemoved)
            {
                if (runbookPhase.DirectoryTypeToJoinTo != DirectoryJoinType.AzureAD)
                {
                    _valueInspector.Notify(runbookPhase.AzureJoinTenantName, runbookPhase.AzureJoinTenantId, Logger.WithName("Remove Autopilot Info"));
                    runbookPhase.IsAutoPilotInfoRemoved = true;
                    runbook.NotifySaved();
                }
            }
        }
        /// <summary>
        /// Calls _processor.Process once for any target other than None, recorded by
        /// IsWindowsHelloForBusinessReset.
        /// </summary>
        void ResetWindowsHello(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            if (!runbookPhase.IsWindowsHelloForBusinessReset)
            {
                if (runbookPhase.DirectoryTypeToJoinTo != DirectoryJoinType.None)
                {
                    _processor.Process(runbook, Logger.WithName("Reset Windows Hello for Business"));
                    runbookPhase.IsWindowsHelloForBusinessReset = true;
                    runbook.NotifySaved();
                }
            }
        }
        /// <summary>
        /// Returns true only when there is no directory to leave. Otherwise it backs up local group
        /// members when a target is set and Intune enrollment is off, then calls Register with the
        /// tenant and directory type. It then marks the step completed, saves, terminates the agent
        /// and returns false.
        /// </summary>
        bool LeaveDirectory(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            if (runbookPhase.DirectoryTypeToRemoveFrom.Value == DirectoryType.None)
                return true;
            if (runbookPhase.DirectoryTypeToJoinTo != DirectoryJoinType.None)
            {
                if (!runbookPhase.ShouldEnrollInIntune)
                {
                    _recordWriter.WriteRecord(runbook, Logger.WithName("Backup Local Group Members"));
                }
            }
            _valueInspector.Register(runbook.TargetEntraTenantId, runbookPhase.DirectoryTypeToRemoveFrom.Value, Logger.WithName("Leave Directory"));
            runbookPhase.DirectoryTypeToRemoveFrom.MarkCompleted();
            runbook.NotifySaved();
            _agentLifecycle.Terminate();
            return false;
        }
        /// <summary>
        /// Takes at most one join path per run: offline Active Directory through CanApprove, online
        /// Active Directory through VerifySignature, or Azure AD through ValidatePackageAsync; the
        /// online paths store their result in HasJoinedTarget. Any attempt ends with the delay
        /// check and Terminate and returns false; the method returns true only when no path was
        /// taken.
        /// </summary>
        async Task<bool> JoinDomainAsync(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            bool joinAttempted = false;
            if (runbookPhase.DirectoryTypeToJoinTo == DirectoryJoinType.ActiveDirectory && runbookPhase.OfflineDomainJoin.Value)
            {
                if (!runbookPhase.OfflineDomainJoin.IsCompleted)
                {
                    if (_deployGate.CanApprove(runbook, Logger.WithName("Offline Domain Join")))
                    {
                        runbookPhase.OfflineDomainJoin.MarkCompleted();
                        runbook.NotifySaved();
                    }
                    joinAttempted = true;
                }
            }
            else if (!runbookPhase.HasJoinedTarget && runbookPhase.DirectoryTypeToJoinTo == DirectoryJoinType.ActiveDirectory)
            {
                runbookPhase.HasJoinedTarget = _deployGate.VerifySignature(_deviceRenamed, runbookPhase.ReuseExistingComputerAccount, runbook.TargetDomain, runbookPhase.ComputerOrgUnit, runbookPhase.AdDomainJoinUsername, runbookPhase.AdDomainJoinPassword, Logger);
                joinAttempted = true;
            }
            else if (!runbookPhase.HasJoinedTarget && runbookPhase.DirectoryTypeToJoinTo == DirectoryJoinType.AzureAD)
            {
                runbookPhase.HasJoinedTarget = await _packageValidator.ValidatePackageAsync(runbook, runbookPhase, runbook.TargetEntraTenantId, runbook.TargetDomain, Logger);
                joinAttempted = true;
            }
            // This runs even when no attempt was made, so while HasJoinedTarget is false, each
            // pass raises FailCount and marks the runbook failed.
            if (!runbookPhase.HasJoinedTarget)
            {
                runbookPhase.FailCount = runbookPhase.FailCount + 1;
                runbook.Status = RunbookStatus.Failed;
            }
            runbook.NotifySaved();
            if (joinAttempted)
            {
                await DelayBeforeRebootAsync(runbookPhase);
                _agentLifecycle.Terminate();
            }
            return !joinAttempted;
        }
        /// <summary>
        /// Acts only after HandleJoinFailureAsync has set RetryWithReboots. If the device still
        /// does not match the target, it reopens the leave step and clears HasJoinedTarget, so the
        /// current run leaves and joins again.
        /// </summary>
        async Task PrepareDomainJoinAsync(Runbook runbook, DomainJoinRunbook2 runbookPhase, CancellationToken stoppingToken)
        {
            if (runbookPhase.RetryWithReboots)
            {
                if (!await VerifyDomainJoinAsync(runbookPhase, stoppingToken))
                {
                    runbookPhase.DirectoryTypeToRemoveFrom.Reset();
                    runbookPhase.HasJoinedTarget = false;
                    runbookPhase.IsInitalReboot = false;
                    runbook.NotifySaved();
                }
            }
        }
        /// <summary>
        /// Compares the joined flags from Inspect with the target type. For Azure targets, a
        /// mismatch waits AzureWaitTime, two minutes by default, then checks once more with
        /// skipRetryForAzure set, so there is at most one wait per call. Cancelling stoppingToken
        /// during the wait throws instead of returning false.
        /// </summary>
        async Task<bool> VerifyDomainJoinAsync(DomainJoinRunbook2 runbookPhase, CancellationToken stoppingToken, bool skipRetryForAzure = false)
        {
            var (joinedToDomain, joinedToAzure) = _valueInspector.Inspect(Logger);
            if (runbookPhase.DirectoryTypeToJoinTo.DoesMatchType(joinedToAzure, joinedToDomain))
            {
                Logger.ReportInfo("Joined to expected domain types");
                return true;
            }
            if (!skipRetryForAzure && runbookPhase.DirectoryTypeToJoinTo.IsAzure())
            {
                await Task.Delay(AzureWaitTime, stoppingToken);
                return await VerifyDomainJoinAsync(runbookPhase, stoppingToken, skipRetryForAzure: true);
            }
            Logger.ReportError("Did not domain join to expected types");
            return false;
        }
    }
}
