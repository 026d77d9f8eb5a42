using System;
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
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
        bool _deviceRenamed;
        TimeSpan _azureWaitTime = TimeSpan.FromMinutes(2d);
        public DomainJoinRunbook (IValueConverter valueConverter, ISubmitter submitter, IValueInspector valueInspector, IRecordWriter recordWriter, IProcessor processor, IAgentLifecycle agentLifecycle, IDeployGate deployGate, IPageHandler pageHandler, DeviceActionBase deviceAction, IPackageValidator packageValidator, IEventSink eventSink, IEventSink2 eventSink2, IRetryPolicy retryPolicy) : base (valueConverter, submitter) => (_valueInspector, _recordWriter, _processor, _agentLifecycle, _deployGate, _pageHandler, _deviceAction, _packageValidator, _eventSink, _eventSink2, _retryPolicy) = (valueInspector, recordWriter, processor, agentLifecycle, deployGate, pageHandler, deviceAction, packageValidator, eventSink, eventSink2, retryPolicy);
        internal TimeSpan AzureWaitTime
        {
            get => _azureWaitTime;
            set => _azureWaitTime = value;
        }
        protected async override Task<bool> RunPhaseAsync(Runbook runbook, DomainJoinRunbook2 runbookPhase, CancellationToken stoppingToken)
        {
            if (!await CacheCredentialsAsync(runbook, runbookPhase, stoppingToken))
                return false;
            if (!LinkHolder.Get(runbookPhase) && DirectoryTypeAccessor.Get(runbookPhase) == DirectoryJoinType.AzureAD)
            {
                if (await _packageValidator.ValidatePackagePolicyAsync(runbook, runbookPhase, OwnerHolder2.Get(runbook), StaticHolder23.Get(runbook), StaticHolder39.Get(runbookPhase), EmptyQueue.Get(this)))
                {
                    MixedHolder08.Set(runbookPhase, true);
                    runbook.NotifySaved();
                }
                else
                {
                    MixedHolder14.Set(runbook, RunbookStatus.Failed);
                    runbook.NotifySaved();
                    DefaultHolder15.Get(this).Submit(runbook, runbookPhase.PhaseType, RunbookStatus.Failed, "Domain join readiness check failed");
                    DefaultHolder15.Get(this).Submit(runbook, null, RunbookStatus.Failed, "Domain join readiness check failed");
                    await DefaultHolder15.Get(this).CheckAsync();
                    await EmptyQueue.Get(this).Session.CheckAsync();
                    return false;
                }
            }
            RemoveAutopilotInfo(runbook, runbookPhase);
            ResetWindowsHello(runbook, runbookPhase);
            await PrepareDomainJoinAsync(runbook, runbookPhase, stoppingToken);
            PrepareOfflineJoin(runbook, runbookPhase);
            ApplyPermissionUpdate(runbook, runbookPhase);
            if (!CompletionCheck.Get(MixedHolder02.Get(runbookPhase)) && !LeaveDirectory(runbook, runbookPhase))
                return false;
            ExecuteIf<string>(runbook, TargetNameHolder.Get(runbookPhase), () =>
            {
                _deviceAction.Rename(InstanceHolder01.Get(TargetNameHolder.Get(runbookPhase)), EmptyQueue.Get(this));
                _deviceRenamed = true;
            });
            if (!await JoinDomainAsync(runbook, runbookPhase))
                return false;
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
            StaticHolder60.Set(runbookPhase, true);
            DomainRequirementFlag.Set(runbookPhase, true);
            FailureCountSetter.Set(runbookPhase, FailureCounter.Get(runbookPhase) + 1);
            MixedHolder14.Set(runbook, RunbookStatus.Failed);
            runbook.NotifySaved();
            DefaultHolder15.Get(this).Submit(runbook, runbookPhase.PhaseType, RunbookStatus.Failed, "Did not domain join to expected types");
            DefaultHolder15.Get(this).Submit(runbook, null, RunbookStatus.Failed, "Did not domain join to expected types");
            await DefaultHolder15.Get(this).CheckAsync();
            await EmptyQueue.Get(this).Session.CheckAsync();
            await DelayBeforeRebootAsync(runbookPhase);
            _agentLifecycle.Terminate();
        }
        async Task DelayBeforeRebootAsync(DomainJoinRunbook2 runbookPhase)
        {
            if (FailureCounter.Get(runbookPhase) > 2 && !InstanceHolder.Get(runbookPhase))
            {
                EmptyQueue.Get(this).ReportWarning($"Has failed {FailureCounter.Get(runbookPhase)} times. Waiting {5} minutes before triggering reboot.");
                await Task.Delay(TimeSpan.FromMinutes(5d));
            }
        }
        void CompleteDomainJoin(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            if (IndexSentinel.Get(runbookPhase))
            {
                _deployGate.Reset(EmptyQueue.Get(this));
            }
            MonitorSentinel.Set(runbookPhase, KeyMaterial.Key);
            Channel.Set(runbookPhase, KeyMaterial.Key);
            StaticHolder29.Set(runbookPhase, KeyMaterial.Key);
            if (DirectoryTypeAccessor.Get(runbookPhase) == DirectoryJoinType.AzureAD || DirectoryTypeAccessor.Get(runbookPhase) == DirectoryJoinType.ActiveDirectory)
            {
                _eventSink2.OnEvent(EmptyQueue.Get(this));
                _retryPolicy.Retry(runbook, EmptyQueue.Get(this));
            }
        }
        void PrepareOfflineJoin(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            if (DirectoryTypeAccessor.Get(runbookPhase) == DirectoryJoinType.ActiveDirectory)
            {
                if (NullCheck.Get(SlotHolder.Get(runbookPhase)))
                {
                    if (!IndexSentinel.Get(runbookPhase))
                    {
                        _deployGate.Initialize(EmptyQueue.Get(this));
                        StaticHolder17.Set(runbookPhase, true);
                        runbook.NotifySaved();
                    }
                }
            }
        }
        void ApplyPermissionUpdate(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            if (DirectoryTypeAccessor.Get(runbookPhase) != DirectoryJoinType.None)
            {
                if (!RegionHolder.Get(runbookPhase))
                {
                    if (runbook.GetPhase<PermissionUpdateTask>() is{} permissionTask)
                    {
                        if (ScanOptions.Get(permissionTask))
                        {
                            if (StaticHolder43.Get(permissionTask) != MigrationMode.DoNotUpdate)
                            {
                                _eventSink.Emit(runbook, EmptyQueue.Get(this));
                                InstanceHolder36.Set(runbookPhase, true);
                                runbook.NotifySaved();
                            }
                        }
                    }
                }
            }
        }
        async Task<bool> CacheCredentialsAsync(Runbook runbook, DomainJoinRunbook2 runbookPhase, CancellationToken stoppingToken)
        {
            if (NullCheck.Get(StatusHolder.Get(runbookPhase)) && !StaticHolder64.Get(StatusHolder.Get(runbookPhase)))
            {
                bool cached = await _pageHandler.HandlePageAsync(runbook, EmptyQueue.Get(this).WithName("Cache User Credentials"), stoppingToken);
                if (cached)
                {
                    StatusHolder.Get(runbookPhase).MarkCompleted();
                    runbook.NotifySaved();
                }
                return cached;
            }
            return true;
        }

        void RemoveAutopilotInfo(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            if (!ConfigSentinel.Get(runbookPhase))
            {
                if (DirectoryTypeAccessor.Get(runbookPhase) != DirectoryJoinType.AzureAD)
                {
                    _valueInspector.Notify(StaticHolder61.Get(runbookPhase), DirectoryTarget.Get(runbookPhase), EmptyQueue.Get(this).WithName("Remove Autopilot Info"));
                    OwnerNameHolder.Set(runbookPhase, true);
                    runbook.NotifySaved();
                }
            }
        }
        void ResetWindowsHello(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            if (!CounterHolder.Get(runbookPhase))
            {
                if (DirectoryTypeAccessor.Get(runbookPhase) != DirectoryJoinType.None)
                {
                    _processor.Process(runbook, EmptyQueue.Get(this).WithName("Reset Windows Hello for Business"));
                    MarkerHolder.Set(runbookPhase, true);
                    runbook.NotifySaved();
                }
            }
        }
        bool LeaveDirectory(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            if (PathSentinel.Get(MixedHolder02.Get(runbookPhase)) == DirectoryType.None)
                return true;
            if (DirectoryTypeAccessor.Get(runbookPhase) != DirectoryJoinType.None)
            {
                if (!StaticHolder39.Get(runbookPhase))
                {
                    _recordWriter.WriteRecord(runbook, EmptyQueue.Get(this).WithName("Backup Local Group Members"));
                }
            }
            _valueInspector.Register(OwnerHolder2.Get(runbook), PathSentinel.Get(MixedHolder02.Get(runbookPhase)), EmptyQueue.Get(this).WithName("Leave Directory"));
            MixedHolder02.Get(runbookPhase).MarkCompleted();
            runbook.NotifySaved();
            _agentLifecycle.Terminate();
            return false;
        }
        async Task<bool> JoinDomainAsync(Runbook runbook, DomainJoinRunbook2 runbookPhase)
        {
            bool joinAttempted = false;
            if (DirectoryTypeAccessor.Get(runbookPhase) == DirectoryJoinType.ActiveDirectory && NullCheck.Get(SlotHolder.Get(runbookPhase)))
            {
                if (!StaticHolder64.Get(SlotHolder.Get(runbookPhase)))
                {
                    if (_deployGate.CanApprove(runbook, EmptyQueue.Get(this).WithName("Offline Domain Join")))
                    {
                        SlotHolder.Get(runbookPhase).MarkCompleted();
                        runbook.NotifySaved();
                    }
                    joinAttempted = true;
                }
            }
            else if (!InstanceHolder.Get(runbookPhase) && DirectoryTypeAccessor.Get(runbookPhase) == DirectoryJoinType.ActiveDirectory)
            {
                AuditTag.Set(runbookPhase, _deployGate.VerifySignature(_deviceRenamed, CredentialStateAccessor.Get(runbookPhase), StaticHolder23.Get(runbook), TicketHolder.Get(runbookPhase), RegistrySentinel.Get(runbookPhase), ResourceSentinel.Get(runbookPhase), EmptyQueue.Get(this)));
                joinAttempted = true;
            }
            else if (!InstanceHolder.Get(runbookPhase) && DirectoryTypeAccessor.Get(runbookPhase) == DirectoryJoinType.AzureAD)
            {
                AuditTag.Set(runbookPhase, await _packageValidator.ValidatePackageAsync(runbook, runbookPhase, OwnerHolder2.Get(runbook), StaticHolder23.Get(runbook), EmptyQueue.Get(this)));
                joinAttempted = true;
            }
            if (!InstanceHolder.Get(runbookPhase))
            {
                FailureCountSetter.Set(runbookPhase, FailureCounter.Get(runbookPhase) + 1);
                MixedHolder14.Set(runbook, RunbookStatus.Failed);
            }
            runbook.NotifySaved();
            if (joinAttempted)
            {
                await DelayBeforeRebootAsync(runbookPhase);
                _agentLifecycle.Terminate();
            }
            return !joinAttempted;
        }
        async Task PrepareDomainJoinAsync(Runbook runbook, DomainJoinRunbook2 runbookPhase, CancellationToken stoppingToken)
        {
            if (StaticHolder74.Get(runbookPhase))
            {
                if (!await VerifyDomainJoinAsync(runbookPhase, stoppingToken))
                {
                    MixedHolder02.Get(runbookPhase).Reset();
                    AuditTag.Set(runbookPhase, false);
                    StaticHolder60.Set(runbookPhase, false);
                    runbook.NotifySaved();
                }
            }
        }
        async Task<bool> VerifyDomainJoinAsync(DomainJoinRunbook2 runbookPhase, CancellationToken stoppingToken, bool skipRetryForAzure = false)
        {
            var (joinedToDomain, joinedToAzure) = _valueInspector.Inspect(EmptyQueue.Get(this));
            if (DomainJoinCheck.IsExpected(DirectoryTypeAccessor.Get(runbookPhase), joinedToDomain, joinedToAzure))
            {
                EmptyQueue.Get(this).ReportInfo("Joined to expected domain types");
                return true;
            }
            if (!skipRetryForAzure && DomainJoinCheck.ShouldRetry(DirectoryTypeAccessor.Get(runbookPhase)))
            {
                await Task.Delay(StaticHolder63.Get(this), stoppingToken);
                return await VerifyDomainJoinAsync(runbookPhase, stoppingToken, skipRetryForAzure: true);
            }
            EmptyQueue.Get(this).ReportError("Did not domain join to expected types");
            return false;
        }
    }
}
