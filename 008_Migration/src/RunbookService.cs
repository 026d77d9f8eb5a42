/*
 * Keeps the agent's list of migration runbooks, merges it with the server's copy and runs the
 * runbooks phase by phase. SetAutoRefresh loads Runbooks.json, merges in the server list fetched
 * for the machine's user SIDs, checks prerequisites and saves the result. GetTimeoutAsync then
 * picks runnable runbooks in start-date order and runs one of them to completion, or reports how
 * long to wait. Every change is written back through SaveLocalRunbookData, which verifies a temp
 * file before moving it over the real file, and a shared static lock makes those writes one at a
 * time.
 */
using WelbeRia.PowerSyncPro.MigrationAgent;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Migration;

[HostedService]
internal class RunbookService : IAccountStore
{
    internal static string? RunbookDataFile;
    internal static string? RunbookTempFile;

    private readonly ILoggingContext                                                                                           _runbookLogger;
    private readonly ApiClient                                                                                                 _migrationApiService;
    private readonly FileStore                                                                                                 _fileStore;
    private readonly ISubmitter                                                                                                _submitter;
    private readonly IScheduledJob                                                                                             _scheduledJob;
    private readonly IAgentSettings                                                                                            _agentSettings;
    private readonly IServiceProvider                                                                                          _serviceProvider;
    private readonly IAccountProvider                                                                                          _accountProvider;
    private readonly IIdentityResolver                                                                                         _identityResolver;
    private readonly IAgentLifecycle                                                                                           _agentLifecycle;
    private readonly IPackageService                                                                                           _packageService;
    private readonly IValueConverter                                                                                           _valueConverter;
    private readonly ITopicClient                                                                                              _topicClient;
    private readonly IFileSigner                                                                                               _fileSigner;
    private readonly IStateful                                                                                                 _agentState;
    private readonly IMigrationSettings                                                                                        _migrationSettings;
    /// <summary>
    /// Keyed by runbook Id; null until SetAutoRefresh runs, and members that use the null-forgiving
    /// operator assume it has been loaded.
    /// </summary>
    private          Dictionary<Guid, Runbook>?                                                                                _runbooks;
    /// <summary>
    /// Set only while GetTimeoutAsync runs a phase, and cleared after each one; volatile because
    /// TenantId and IsEnabled may read it from other threads.
    /// </summary>
    private volatile Runbook?                                                                                                  _runbookInProgress;

    public RunbookService(
                          ILoggerFactory loggerFactory,
                          ApiClient migrationApiService,
                          FileStore fileStore,
                          IServiceProvider serviceProvider,
                          ISubmitter submitter,
                          IScheduledJob scheduledJob,
                          IAgentSettings agentSettings,
                          IAccountProvider accountProvider,
                          IIdentityResolver identityResolver,
                          IAgentLifecycle agentLifecycle,
                          IPackageService packageService,
                          IValueConverter valueConverter,
                          ITopicClient topicClient,
                          IFileSigner fileSigner,
                          IStateful agentState,
                          IMigrationSettings migrationSettings)
    {
        // Only the logger is built here; every other dependency is stored exactly as passed in.
        _runbookLogger = new MigrationAgent2(loggerFactory.CreateLogger("Runbook Manager"), scheduledJob);
        _migrationApiService = migrationApiService;
        _fileStore = fileStore;
        _submitter = submitter;
        _scheduledJob = scheduledJob;
        _agentSettings = agentSettings;
        _serviceProvider = serviceProvider;
        _accountProvider = accountProvider;
        _identityResolver = identityResolver;
        _agentLifecycle = agentLifecycle;
        _packageService = packageService;
        _valueConverter = valueConverter;
        _topicClient = topicClient;
        _fileSigner = fileSigner;
        _agentState = agentState;
        _migrationSettings = migrationSettings;
    }

    /// <summary>
    /// Static, so saves are made one at a time across all instances, not just within one service.
    /// </summary>
    private static readonly SemaphoreSlim ScriptWriteLock = new SemaphoreSlim(1, 1);

    public Guid? TenantId
    {
        get
        {
            // Copied to a local so the null check and the Id read see the same runbook even if
            // another thread clears the field in between.
            var runbook = _runbookInProgress;
            if (runbook == null)
            {
                return null;
            }

            return runbook.Id;
        }
    }

    /// <summary>
    /// True only once runbooks have been loaded and at least one exists.
    /// </summary>
    public bool IsReadOnly => _runbooks is not null && _runbooks.Count > 0;

    public bool IsEnabled => _runbookInProgress != null;

    public Runbook? FindAccount(Guid runbookId)
    {
        // Throws NullReferenceException if called before SetAutoRefresh has created the
        // dictionary.
        if (_runbooks!.TryGetValue(runbookId, out var runbook))
        {
            return runbook;
        }

        return null;
    }

    private List<IRunbookContext>? GetRunbooks()
    {
        _runbookLogger.ReportInfo("Requesting latest runbooks");
        var getRunbooksRequest = new RunbookRequest();
        getRunbooksRequest.UserSids = GetUserIds();
        // The server picks the runbooks by the SIDs sent; a null Runbooks list makes
        // SetAutoRefresh keep the local data unchanged.
        var response = _migrationApiService.SendMessage<RunbookResponse, RunbookRequest>("/runbooks", getRunbooksRequest, default);
        return response.Runbooks;
    }

    private List<string> GetUserIds()
    {
        // A HashSet is used so SIDs shared by several profiles, or added again as aliases, are
        // sent only once.
        var userIds = _agentSettings.GetAllProfiles(null)
                                    .Select(profile => profile.Sid)
                                    .Where(userId => SidStringValidator.IsValid(userId))
                                    .ToHashSet();
        var userIdAliases = _agentSettings.GetMigratedUsersMapping();
        if (userIdAliases.Count > 0)
        {
            // Adds the alias key whenever its mapped value is a SID on this machine. Example:
            // profile SID B with mapping A→B gives {B, A}; a mapping C→D with no profile D adds
            // nothing.
            foreach (var alias in userIdAliases)
            {
                if (userIds.Contains(alias.Value))
                {
                    userIds.Add(alias.Key);
                }
            }
        }

        return userIds.ToList();
    }

    private Dictionary<Guid, Runbook>? ParseRunbooksData(string runbookData)
    {
        // Newtonsoft returns null for the JSON literal null and throws on malformed text, so a
        // corrupt file stops SetAutoRefresh with an exception.
        return JsonConvert.DeserializeObject<Dictionary<Guid, Runbook>>(runbookData);
    }

    public void SetAutoRefresh(bool refreshFromServer)
    {
        _agentState.CurrentState = AgentService.State.Busy;
        // Reloads from disk on every call, so the file replaces whatever was held in memory.
        if (_fileStore.DoesFileExist("Runbooks.json"))
        {
            _runbooks = ParseRunbooksData(_fileStore.ReadAllText("Runbooks.json"));
        }

        if (_runbooks == null)
        {
            _runbooks = new Dictionary<Guid, Runbook>();
        }
        // Offline mode: only re-attaches the save handlers to the loaded runbooks and skips the
        // merge and save.
        if (!refreshFromServer)
        {
            SetupFallbackUser();
            return;
        }

        var newRunbooks = GetRunbooks();
        if (newRunbooks == null)
        {
            return;
        }

        // Snapshot of local NotStarted runbooks taken before merging; UpdateRunbooks strikes off
        // each one the server still lists, and the rest are deleted.
        var pendingRunbookIds = _runbooks.Where(r => r.Value.Status == RunbookStatus.NotStarted).Select(r => r.Key).ToHashSet();

        UpdateRunbooks(newRunbooks, pendingRunbookIds);
        SaveLocalRunbookData();
        _runbookLogger.ReportInfo("Runbooks updated");

        CheckAllRunbooks();
        SetupFallbackUser();
        _agentState.CurrentState = AgentService.State.Idle;
    }

    private void SaveLocalRunbookData()
    {
        // Blocks without timeout until any other save finishes.
        ScriptWriteLock.Wait();
        try
        {
            var       settings = JsonConvert.SerializeObject(_runbooks);
            _fileStore.WriteAllText("Runbooks.json.tmp", settings);

            // The temp file is written once and then re-read up to five times, 500 ms apart, so a
            // failing check waits about 2.5 seconds in total before the exception below.
            int retryCount = 5;
            while (retryCount-- > 0)
            {
                var newSettings = _fileStore.ReadAllText("Runbooks.json.tmp");
                // Accepted only when the text read back equals what was written, parses, and holds
                // as many runbooks as memory; only then is Runbooks.json overwritten, so a bad
                // write never replaces the previous file.
                if (newSettings == settings)
                {
                    try
                    {
                        var newSettingsData = ParseRunbooksData(newSettings);
                        if (newSettingsData!.Count == _runbooks!.Count)
                        {
                            _fileStore.MoveFile("Runbooks.json.tmp", "Runbooks.json", true);
                            return;
                        }
                        _runbookLogger.ReportError($"Runbook data stored on system did not save all the runbooks. Stored {newSettingsData.Count} but expected {_runbooks.Count}");
                    }
                    catch (Exception e)
                    {
                        _runbookLogger.ReportError(e, "Runbook data stored on system could not be parsed. " + e.Message);
                    }
                }
                else
                {
                    _runbookLogger.ReportError("Runbook data stored on system does not match the expected value");
                }

                Thread.Sleep(500);
            }
        }
        finally
        {
            ScriptWriteLock.Release();
        }
        // Reached only after all five checks fail; the lock has already been released by the
        // finally block.
        throw new InvalidOperationException("Failed to save the runbooks file correctly");
    }

    private void SetupFallbackUser()
    {
        // Attaches the saving handler only to runbooks whose OnSave has no subscribers, so
        // repeated SetAutoRefresh calls do not stack duplicate handlers and trigger several saves
        // per notification.
        foreach (var runbook in _runbooks!.Values)
        {
            if (runbook.OnSave != null)
            {
                if (runbook.OnSave.GetInvocationList().Length != 0)
                {
                    continue;
                }
            }

            runbook.OnSave += RunbookOnUserFoundHandler;
        }
    }

    /// <summary>
    /// The removedRunbookIds set is changed in place: ids found in the server list are taken out,
    /// and whatever remains is deleted at the end.
    /// </summary>
    private void UpdateRunbooks(List<IRunbookContext> newRunbooks, HashSet<Guid> removedRunbookIds)
    {
        foreach (var runbookContext in newRunbooks)
        {
            // Resolved for every server entry, but only stored for new or NotStarted runbooks;
            // complete and in-progress runbooks keep their local object.
            var newRunbook = _identityResolver.ResolveIdentity(runbookContext);
            if (_runbooks!.TryGetValue(runbookContext.Id, out var existingRunbook))
            {
                removedRunbookIds.Remove(runbookContext.Id);
                if (existingRunbook.Status == RunbookStatus.NotStarted)
                {
                    _runbookLogger.ReportInfo("Updating runbook '{0}'", runbookContext.Name);
                    _runbooks[runbookContext.Id] = newRunbook;
                    // The early-start flag carries over to the replacement only if it has an
                    // AvailableFromTime that is already in the past; otherwise the new copy keeps
                    // its own value.
                    if (existingRunbook.UserStartedEarly)
                    {
                        if (newRunbook.AvailableFromTime.HasValue)
                        {
                            if (newRunbook.GetAvailableFromDateTimeOffset()!.Value < DateTimeOffset.Now)
                            {
                                newRunbook.UserStartedEarly = true;
                            }
                        }
                    }
                }
                else if (existingRunbook.Status == RunbookStatus.Complete)
                {
                    // Only the name of a completed runbook follows the server; phases and status
                    // stay as recorded locally.
                    existingRunbook.Name = runbookContext.Name;
                    _runbookLogger.ReportInfo("Runbook '{0}' has been completed so not updating", existingRunbook.Name);
                }
                else if (_identityResolver.IsAuthorized(existingRunbook, runbookContext))
                {
                    _runbookLogger.ReportInfo("Updating in progress runbook '{0}'", existingRunbook.Name);
                }
                else
                {
                    _runbookLogger.ReportInfo("In progress runbook '{0}' still up to date.", existingRunbook.Name);
                }
            }
            else
            {
                _runbookLogger.ReportInfo("Inserting runbook '{0}'", runbookContext.Name);
                _runbooks[runbookContext.Id] = newRunbook;
            }

            // Only logs; the server OS setting does not remove or block the runbook in this
            // method.
            if (PrivilegeHelper.HasPrivilege())
            {
                if (!newRunbook.AllowOnServerOS)
                {
                    _runbookLogger.ReportError("Runbook '{0}' will not run on this server as per the runbook settings.", newRunbook.Name);
                }
            }
        }

        // Example: local {A NotStarted, B InProgress} and server [B, C] give a set of {A}; C is
        // inserted, A is removed, and B is kept although only its stored copy is used.
        foreach (var removedRunbookId in removedRunbookIds)
        {
            _runbookLogger.ReportInfo("Removing runbook '{0}'", _runbooks![removedRunbookId].Name);
            _runbooks.Remove(removedRunbookId);
        }
    }

    /// <summary>
    /// Only reports missing prerequisites; IsRunnable separately returns false for such runbooks
    /// because a missing prerequisite cannot be Complete.
    /// </summary>
    private void CheckAllRunbooks()
    {
        foreach (var runbook in _runbooks!.Values)
        {
            if (runbook.PrerequisiteRunbookIds is not null)
            {
                List<string> missingPrerequisiteRunbooks = new List<string>();
                var          i                           = 0;
                while (i < runbook.PrerequisiteRunbookIds.Count)
                {
                    if (!_runbooks.ContainsKey(runbook.PrerequisiteRunbookIds[i]))
                    {
                        missingPrerequisiteRunbooks.Add(runbook.PrerequisiteRunbookIds[i].ToString());
                    }

                    i++;
                }

                if (missingPrerequisiteRunbooks.Count > 0)
                {
                    _runbookLogger.ReportError("Runbook '{0}' will not run as the following prerequisite runbooks do not exist: {1}", runbook.Name, string.Join(", ", missingPrerequisiteRunbooks));
                }
            }
        }
    }

    /// <summary>
    /// Returns the earliest start date among runnable runbooks, or null when nothing is loaded,
    /// nothing is runnable, or any runnable runbook is already in progress or started early.
    /// </summary>
    public DateTimeOffset? GetExpiryTime()
    {
        if (_runbooks == null)
        {
            return null;
        }

        DateTimeOffset? min = null;
        foreach (var runbook in _runbooks.Values)
        {
            if (IsRunnable(runbook))
            {
                if (runbook.Status == RunbookStatus.InProgress || runbook.UserStartedEarly)
                {
                    return null;
                }

                var startDate = runbook.ComputeStartDate();
                // Keeps the current minimum when it is not later than this start. Example: starts
                // of 10:00 then 09:00 give min 10:00, then 09:00 because 10:00 > 09:00.
                if (min.HasValue && !(min > startDate))
                {
                    continue;
                }

                min = startDate;
            }
        }

        return min;
    }

    /// <summary>
    /// True as soon as any runnable runbook is InProgress; runbooks blocked by prerequisites or
    /// CanRun are ignored.
    /// </summary>
    public bool HasExpired()
    {
        if (_runbooks == null)
        {
            return false;
        }

        foreach (var runbook in _runbooks.Values)
        {
            if (IsRunnable(runbook))
            {
                if (runbook.Status == RunbookStatus.InProgress)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Runs at most one runbook per call and returns how long to wait before the next call. Zero
    /// means a runbook ran or users were not ready, one minute means a phase failed, and
    /// TimeSpan.MaxValue means nothing was runnable or scheduled. Example: runnable runbooks
    /// available in 30 and 10 minutes return 10 minutes.
    /// </summary>
    public async Task<TimeSpan> GetTimeoutAsync(TimeSpan maxWaitTimeForUsers, CancellationToken stoppingToken)
    {
        var runbookExecuted    = false;
        var minRunbookTimeSpan = TimeSpan.MaxValue;
        _runbookInProgress = null;
        // With ForceMigration every runbook is taken in start order, skipping prerequisites,
        // CanRun, the schedule and the wait for users.
        var ignoreSchedule = _migrationSettings.ForceMigration;

        var runbooksSortedByStart = _runbooks!.Values.OrderBy(r => r.ComputeStartDate());
        foreach (var runbook in runbooksSortedByStart)
        {
            if (!ignoreSchedule)
            {
                if (!IsRunnable(runbook))
                {
                    continue;
                }

                var timeSpan = GetStartTimeScriptRunsNext(runbook);
                if (timeSpan.HasValue)
                {
                    if (timeSpan.Value < minRunbookTimeSpan)
                    {
                        minRunbookTimeSpan = timeSpan.Value;
                    }

                    // A runbook that is not yet due only lowers the wait and marks the agent
                    // Waiting; the loop moves on to later runbooks.
                    _agentState.CurrentState = AgentService.State.Waiting;
                    continue;
                }

                var usersReady = await _packageService.WaitForUnlockAsync(maxWaitTimeForUsers, runbook, stoppingToken);
                if (!usersReady)
                {
                    // Stops the whole pass and asks for an immediate retry instead of trying the
                    // next runbook.
                    minRunbookTimeSpan = TimeSpan.Zero;
                    break;
                }
            }

            await _packageService.ReleaseAsync(runbook, stoppingToken);

            // Each pass runs one phase; looping until Complete runs all remaining phases back to
            // back unless cancellation, shutdown or a failed phase stops it.
            while (runbook.Status != RunbookStatus.Complete && !stoppingToken.IsCancellationRequested)
            {
                _runbookInProgress = runbook;
                var success = await DoRunbookWorkInternal(runbook, stoppingToken);
                runbookExecuted    = true;
                minRunbookTimeSpan = TimeSpan.Zero;
                _runbookInProgress = null;

                // Checked after every phase so the agent stops between phases instead of starting
                // the next one.
                if (_agentLifecycle.IsShuttingDown || ConfigFlags.IsStopping)
                {
                    await _agentLifecycle.StopAsync();
                    break;
                }

                if (!success)
                {
                    minRunbookTimeSpan = TimeSpan.FromMinutes(1);
                    break;
                }
            }

            // Having started a runbook ends the pass, so runbooks later in the order wait for the
            // next call.
            if (runbookExecuted)
            {
                break;
            }
        }

        return minRunbookTimeSpan;
    }

    private TimeSpan? GetStartTimeScriptRunsNext(Runbook runbook)
    {
        // AvailableFromTime wins over the computed start date. Example: next = now + 5 minutes
        // returns about 5 minutes; any past or present time returns null, meaning the runbook may
        // start now.
        DateTimeOffset next = runbook.GetAvailableFromDateTimeOffset() ?? runbook.ComputeStartDate();
        if (next > DateTimeOffset.Now)
        {
            return next.Subtract(DateTimeOffset.Now);
        }

        return null;
    }

    private async Task<bool> DoRunbookWorkInternal(Runbook runbook, CancellationToken stoppingToken)
    {
        // A runbook-scoped logger passed down to the phase and completion logging.
        var runbookLogger = _valueConverter.CreateAgent(runbook, null, null);
        if (runbook.Status == RunbookStatus.InProgress)
        {
            runbook.Status = RunbookStatus.InProgress;
            // Sends InProgress to the server again only when the runbook already had that status,
            // then runs the next phase.
            _submitter.Submit(runbook, null, RunbookStatus.InProgress, null);
        }

        return await RunCurrentPhaseAsync(runbook, runbookLogger, stoppingToken);
    }

    /// <summary>
    /// Collects both the old profile SID and any new SID from each translation, so topics cover the
    /// accounts before and after migration.
    /// </summary>
    private void RegisterUserTranslations(Runbook runbook)
    {
        var userIds = new HashSet<string>();
        foreach (var translation in _accountProvider.ResolveTranslations(runbook, null))
        {
            if (translation.NewSid != null)
            {
                userIds.Add(translation.NewSid);
            }

            userIds.Add(translation.UserProfile.Sid);
        }

        _topicClient.AddTopics(userIds, runbook);
        // Topics are still registered during shutdown, but no connection is opened.
        if (!_agentLifecycle.IsShuttingDown)
        {
            _topicClient.Connect();
        }
    }

    private async Task CompleteRunbookAsync(Runbook runbook, IRunbookPhase? phaseToRun, ILoggingContext runbookLogger)
    {
        // Does nothing until every phase is complete, so callers may call it after each phase.
        if (!runbook.AreAllPhasesCompleted())
        {
            return;
        }

        runbook.Status = RunbookStatus.Complete;
        var logger = phaseToRun != null ? runbookLogger.WithNameAndKind("Runbook Completed", phaseToRun.PhaseType) : runbookLogger.WithName("Runbook Completed");
        logger.ReportInfo("Runbook '{0}' (ID: '{1}') completed", runbook.Name, runbook.Id);
        _submitter.Submit(runbook, null, RunbookStatus.Complete, null);
        RegisterUserTranslations(runbook);
        // After submitting Complete, waits for the submitter check and then a scheduled job run
        // before returning.
        await _submitter.CheckAsync();
        await _scheduledJob.RunJobAsync();
    }

    private async Task<bool> RunCurrentPhaseAsync(Runbook runbook, ILoggingContext runbookLogger, CancellationToken stoppingToken)
    {
        // Phases run in list order; the first one not yet Complete is the one to run, including
        // one left InProgress by an earlier failure.
        var phaseToRun = runbook.Phases.FirstOrDefault(phase => phase.PhaseStatus != RunbookStatus.Complete);
        if (runbook.Status == RunbookStatus.NotStarted)
        {
            var startLogger = phaseToRun != null ? runbookLogger.WithNameAndKind("Runbook Started", phaseToRun.PhaseType) : runbookLogger.WithName("Runbook Started");
            startLogger.ReportInfo("Starting runbook '{0}' (ID: '{1}'). Migration Agent Version {2} running on {3}",
                                   runbook.Name,
                                   runbook.Id,
                                   _migrationApiService.Version,
                                   Environment.MachineName);
            // The start message and job run happen on every pass while the status is still
            // NotStarted; this method never changes the runbook status itself.
            await _scheduledJob.RunJobAsync();
        }

        // With no pending phase the runbook is finished here and true is returned, so the caller's
        // loop ends once the status is Complete.
        if (phaseToRun == null)
        {
            await CompleteRunbookAsync(runbook, phaseToRun, runbookLogger);
            runbook.NotifySaved();
            return true;
        }

        // The phase is marked InProgress and NotifySaved is called before any work starts.
        phaseToRun.PhaseStatus = RunbookStatus.InProgress;
        runbook.NotifySaved();

        var engine = GetScriptEngine(phaseToRun);
        // No registered engine for this phase type counts as a failure, so GetTimeoutAsync retries
        // after one minute.
        if (engine == null)
        {
            return false;
        }

        // Every phase except Completion resets the account first.
        if (phaseToRun.PhaseType != DomainJoinTarget.Completion)
        {
            _packageService.ResetAccount(runbook);
        }

        _submitter.Submit(runbook, phaseToRun.PhaseType, RunbookStatus.InProgress, null);

        // On failure the phase stays InProgress and false is returned; nothing is submitted as
        // failed here.
        bool success = await engine.ValidateAccessAsync(runbook, phaseToRun, stoppingToken);
        if (success)
        {
            _submitter.Submit(runbook, phaseToRun.PhaseType, RunbookStatus.Complete, null);
            phaseToRun.PhaseStatus = RunbookStatus.Complete;
            await CompleteRunbookAsync(runbook, phaseToRun, runbookLogger);
            runbook.NotifySaved();
        }

        return success;
    }

    private IAccessValidator? GetScriptEngine(IRunbookPhase phase)
    {
        // Builds IRequestHandler<T> for the phase's runtime type, not its declared type, and
        // resolves it from the service provider. An unregistered type gives null, and a registered
        // service that does not implement IAccessValidator makes the cast throw
        // InvalidCastException.
        var       type = typeof(IRequestHandler<>);
        Type[]    typeArgs = new[] { phase.GetType() };
        Type      genericType = type.MakeGenericType(typeArgs);
        var taskManager = _serviceProvider.GetService(genericType);

        return (IAccessValidator?)taskManager;
    }

    private bool IsRunnable(Runbook runbook)
    {
        // A null or empty prerequisite list means there are no prerequisites; any prerequisite
        // that is missing or not Complete makes the runbook not runnable.
        if (runbook.PrerequisiteRunbookIds != null)
        {
            foreach (var prerequisiteId in runbook.PrerequisiteRunbookIds)
            {
                if (_runbooks!.TryGetValue(prerequisiteId, out var prerequisite))
                {
                    if (prerequisite.Status == RunbookStatus.Complete)
                    {
                        continue;
                    }
                }

                return false;
            }
        }

        // After prerequisites pass, the runbook's own CanRun decides, using a fresh runbook-scoped
        // logger.
        return runbook.CanRun(_valueConverter.CreateAgent(runbook, null, null));
    }

    /// <summary>
    /// Removes fallback accounts of completed runbooks once their deletion delay has passed.
    /// Example: created 4 days ago with a 3-day delay, the account is removed and its name cleared
    /// so later calls skip it.
    /// </summary>
    public void Reset()
    {
        var runbooksChanged = false;
        foreach (var runbook in _runbooks!.Values.Where(r => r.Status == RunbookStatus.Complete))
        {
            var logger = _valueConverter.CreateAgent(runbook, null, null);
            try
            {
                var variable = runbook.GetPhase<MigrationStep>();
                if (variable is not null)
                {
                    if (!string.IsNullOrEmpty(variable.FallbackAccountUserName) && variable.HasCreatedFallbackAccount)
                    {
                        // A delay of zero or less means this method never removes the account.
                        if (variable.FallbackAccountDeletionDelayInDays > 0)
                        {
                            // A missing creation time counts as now, so with a positive delay the
                            // account is not due on this call.
                            var answeredAt = variable.FallbackUserCreatedTime ?? DateTimeOffset.Now;
                            if (answeredAt.AddDays(variable.FallbackAccountDeletionDelayInDays) <= DateTimeOffset.Now)
                            {
                                _fileSigner.RemoveSignature(variable.FallbackAccountUserName, logger);
                                variable.FallbackAccountUserName = null;
                                runbooksChanged       = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger?.ReportError(e, "Error trying to remove fallback user");
            }
        }

        if (runbooksChanged)
        {
            SaveLocalRunbookData();
            // Blocks on the job run, unlike the awaited calls elsewhere.
            _scheduledJob.RunJobAsync().Wait();
        }
    }

    /// <summary>
    /// Handler attached by SetupFallbackUser: any OnSave invocation saves the whole runbook
    /// dictionary, and a failed save's exception goes to whoever raised the event.
    /// </summary>
    private void RunbookOnUserFoundHandler(object? sender, EventArgs eventArgs)
    {
        SaveLocalRunbookData();
    }
}
