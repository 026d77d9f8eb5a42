/*
 * Coordinates helper processes that notify each logged-on user session about a migration runbook.
 * WaitForUnlockAsync keeps showing a "runbook available" notification in each session until the
 * forced start time or a wait limit passes, or a user accepts an early start by closing it with
 * exit code 0. A snooze time stored per user in the registry suppresses that notification.
 * ReleaseAsync shows a start warning, waits for those processes to exit, and then opens an
 * in-progress message per session through SetRetryCount. ReportProgress closes those messages
 * again for one session or for all of them.
 */
namespace Migration;

using WelbeRia.PowerSyncPro.MigrationAgent;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

[HostedService]
internal class RunbookScheduler : IPackageService
{
    /// <summary>
    /// Starts, finds and lists processes per session. The ids it returns are used as session ids
    /// throughout.
    /// </summary>
    private readonly IProcessManager _actionProcessControl;
    private readonly ILoggingContext _logger;
    private readonly FileStore _fileStore;
    private readonly IStateful _agentState;
    /// <summary>
    /// In-progress message processes keyed by session id. SetRetryCount and ResetAccount add
    /// entries, and ReportProgress kills and removes them.
    /// </summary>
    private readonly Dictionary<int, Process> _notificationProcessList = new();
    /// <summary>
    /// Holds the notification processes started by ShowRunbookAvailable, keyed by session id. They
    /// are cleared when WaitForUnlockAsync stops waiting.
    /// </summary>
    private readonly Dictionary<int, Process> _inProgressMessageProcessList = new();
    /// <summary>
    /// Each source completes when the matching notification process exits, so WaitForUnlockAsync
    /// wakes up before its one-minute delay ends.
    /// </summary>
    private readonly Dictionary<int, TaskCompletionSource<bool>> _taskCompletionSources = new();

    public RunbookScheduler(IValueConverter loggerFactory, IProcessManager actionProcessControl, FileStore fileStore, IStateful agentState)
    {
        _actionProcessControl = actionProcessControl;
        _logger = loggerFactory.CreateAgent((Guid?)null, null, "Migration Notification Manager");
        _fileStore = fileStore;
        _agentState = agentState;
    }

    public void SetRetryCount(Runbook runbook, int userSessionId)
    {
        if (runbook.IsSilent)
        {
            return;
        }

        // The dictionary check allows one in-progress message per session. Repeated calls, such as
        // one per polling pass in NotifyActiveUsersOfInProgressRunbookAsync, do not start
        // duplicates.
        if (_notificationProcessList.ContainsKey(userSessionId) == false)
        {
            var process = _actionProcessControl.StartProcess($"-migration-in-progress {runbook.Id}", userSessionId, ShowInProgressMessage);
            // A null process means the start failed, so nothing is tracked and a later call for
            // this session tries again.
            if (process != null)
            {
                _notificationProcessList.Add(userSessionId, process);
            }
        }
    }

    public void ResetAccount(Runbook runbook)
    {
        if (runbook.IsSilent)
        {
            return;
        }

        // Does what SetRetryCount does, but for every session the process manager currently
        // reports.
        foreach (var userSessionId in _actionProcessControl.GetProcessIds())
        {
            if (_notificationProcessList.ContainsKey(userSessionId) == false)
            {
                var process = _actionProcessControl.StartProcess($"-migration-in-progress {runbook.Id}", userSessionId, ShowInProgressMessage);
                if (process != null)
                {
                    _notificationProcessList.Add(userSessionId, process);
                }
            }
        }
    }

    public void ReportProgress(UserSession userSession)
    {
        // A null session means close the message in every session.
        if (userSession == null)
        {
            foreach (var kvp in _notificationProcessList)
            {
                try
                {
                    // Kill can throw if the process has already exited. Failures are swallowed so
                    // the remaining processes are still handled.
                    kvp.Value.Kill();
                }
                catch
                {
                    // ignored
                }
            }

            _notificationProcessList.Clear();
            return;
        }

        var userSessionId = userSession.SessionId;
        if (_notificationProcessList.TryGetValue(userSessionId, out var process))
        {
            try
            {
                process.Kill();
            }
            catch
            {
                // ignored
            }

            _notificationProcessList.Remove(userSessionId);
        }
    }

    public async Task<bool> WaitForUnlockAsync(TimeSpan maxWaitTimeForUsers, Runbook runbook, CancellationToken stoppingToken)
    {
        // The forced start time is computed once, so every deadline check in the loop compares
        // against the same value.
        var forceStartTime = runbook.ComputeStartDate();
        var startTime = DateTime.Now;
        // Example: with maxWaitTimeForUsers of 60 minutes and a call at 10:00, waiting stops at
        // 11:00 at the latest, or earlier if the forced start time comes first.
        var giveUpStartingMigrationTime = startTime.Add(maxWaitTimeForUsers);

        // if users are not considered, the start time has passed or an early start was requested, proceed with running the migration
        if (runbook.Status != RunbookStatus.NotStarted || forceStartTime < DateTimeOffset.Now || runbook.UserStartedEarly == true)
        {
            // A return of true means go ahead now, with no prompt. Every other exit from this
            // method returns false.
            return true;
        }

        // wait for us to either hit the force start time or for a user to respond to the prompt
        _logger.ReportInfo("Runbook {0} is available to be ran, waiting for a user to confirm starting early.", runbook.Name);
        while (stoppingToken.IsCancellationRequested == false)
        {
            // if we have hit the forceStartTime or waited long enough, stop waiting
            if (forceStartTime < DateTimeOffset.Now || DateTime.Now > giveUpStartingMigrationTime)
            {
                CleanupInProgressMessageProcesses();
                return false;
            }

            foreach (var userSessionId in _actionProcessControl.GetProcessIds())
            {
                // Sessions with no tracked notification fall through to ShowRunbookAvailable
                // below. This also covers sessions whose process was removed in an earlier pass.
                if (_inProgressMessageProcessList.TryGetValue(userSessionId, out var inProgressMessageProcess))
                {
                    if (inProgressMessageProcess.HasExited == false)
                    {
                        // A notification that is still open is left alone, so the user is not
                        // shown a second one.
                        continue;
                    }

                    if (inProgressMessageProcess.HasExited)
                    {
                        // Exit code 0 is read as the user agreeing to start early. The flag is
                        // saved, so later calls to this method and to ReleaseAsync return
                        // immediately.
                        if (inProgressMessageProcess.ExitCode == 0)
                        {
                            runbook.UserStartedEarly = true;
                            runbook.NotifySaved();
                            CleanupInProgressMessageProcesses();
                            var userName = _actionProcessControl.GetProcessName(userSessionId);
                            _logger.ReportInfo("User {0} requested runbook {1} to be started early", SidStringValidator.ToAccountName(userName) ?? userName, runbook.Name);
                            return false;
                        }
                    }

                    if (inProgressMessageProcess.HasExited)
                    {
                        // A notification closed with any other exit code is forgotten. The same
                        // pass then shows a fresh one in this session.
                        _inProgressMessageProcessList.Remove(userSessionId);
                        _taskCompletionSources.Remove(userSessionId);
                    }
                }

                await ShowRunbookAvailable(userSessionId, runbook, forceStartTime, _inProgressMessageProcessList);
            }

            var tasks = _taskCompletionSources.Values.Select(tcs => tcs.Task).Cast<Task>().ToList();
            // Waiting on the completion sources together with the delay means the loop runs again
            // when any notification closes, or after one minute. When the token is cancelled the
            // delay finishes, and the loop condition ends the wait.
            tasks.Add(Task.Delay(TimeSpan.FromMinutes(1), stoppingToken)); // Add a delay task to avoid waiting indefinitely
            var completedTask = await Task.WhenAny(tasks);
        }

        return false;
    }

    private void CleanupInProgressMessageProcesses()
    {
        foreach (var kvp in _inProgressMessageProcessList)
        {
            try
            {
                if (!kvp.Value.HasExited)
                {
                    kvp.Value.Kill();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        _inProgressMessageProcessList.Clear();
    }

    private async Task ShowRunbookAvailable(int userSessionId, Runbook runbook, DateTimeOffset forcedStartTime, Dictionary<int, Process> processes)
    {
        var userSid = _actionProcessControl.GetProcessName(userSessionId);
        var result = GetNotificationExpiration(userSid);

        if (result != null)
        {
            // While the stored snooze time is still in the future, no notification is written or
            // started for this user, and the agent state is set to Idle. The check runs again on
            // the next pass of the wait loop.
            if (DateTimeOffset.Now <= result)
            {
                _agentState.CurrentState = AgentService.State.Idle;
                return;
            }
        }

        var runbookNotificationAvailable = new SharedFileSource();
        // "{StartDate}" in the configured text becomes the forced start time in local time.
        // Because string.Format parses the text, any other braces in it are treated as format
        // syntax. Missing text produces an empty string.
        runbookNotificationAvailable.NotificationText = string.Format(runbook.AvailableFromNotificationText?.Replace("{StartDate}", "{0}") ?? "", forcedStartTime.LocalDateTime.ToString());

        var runbookNotificationAvailableJson = JsonSerializer.Serialize(runbookNotificationAvailable, JsonOptionsHolder.JsonOptions);
        // The file name combines the runbook id and the session id, so each session gets its own
        // notification file. The name is then passed to the child process through the /file:
        // argument.
        var valueName = $"{runbook.Id}\\{userSessionId}";
        await _fileStore.WriteAllTextAsync(valueName, runbookNotificationAvailableJson);

        // The value from GetProcessName is used both as the account that is given read access and
        // as the HKEY_USERS subkey in GetNotificationExpiration.
        _fileStore.GiveReadAccessToFile(valueName, userSid);

        var exited = false;
        var notificationProcess =
            _actionProcessControl.StartProcess(
                $"-runbook-available-notification {runbook.Id} /file:{valueName}", userSessionId,
                exception =>
                {
                    // This flag only helps if the error callback runs before StartProcess returns.
                    // In that case the failed process is not tracked.
                    exited = true;
                    _logger.ReportError(exception, "Error trying to notify user about the available runbook");
                });

        if (exited == false)
        {
            _ = notificationProcess.SafeHandle;
            processes[userSessionId] = notificationProcess;
            var completionSource = new TaskCompletionSource<bool>(false);
            _taskCompletionSources[userSessionId] = completionSource;
            // The handler is attached before raising is enabled, so an exit that happens right
            // after enabling still completes the source.
            notificationProcess.Exited += (sender, args) => completionSource.TrySetResult(true);
            notificationProcess.EnableRaisingEvents = true;
        }
    }

    private DateTimeOffset? GetNotificationExpiration(string keyName)
    {
        // CreateSubKey creates the key if it is missing, so a user with no settings gets back an
        // empty key rather than null.
        using (var key = Registry.Users.CreateSubKey($"{keyName}\\SOFTWARE\\WelbeRia\\Migration Agent", false))
        {
            if (key == null) return null;
            var value = key.GetValue("RunbookAvailableNotificationSnoozeTime") as string;
            // The value is parsed with the invariant culture. A missing or unparseable value
            // returns null, which means no snooze.
            return DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) ? parsed : null;
        }
    }

    public async Task ReleaseAsync(Runbook runbook, CancellationToken stoppingToken)
    {
        // Uses the same skip conditions as WaitForUnlockAsync, and also skips silent runbooks,
        // which never show messages.
        if (runbook.Status != RunbookStatus.NotStarted || runbook.IsSilent || runbook.UserStartedEarly == true)
        {
            return;
        }

        await WaitForAnyInProgressProcessesToCompleteAsync(runbook, stoppingToken);
    }

    private async Task<bool> WaitForAnyInProgressProcessesToCompleteAsync(Runbook runbook, CancellationToken stoppingToken)
    {
        // If the process manager reports nothing running, this returns true without showing any
        // warning.
        if (_actionProcessControl.IsRunning() == false) return true;
        _logger.WithTenant(runbook).ReportInfo("Users are logged on. Waiting 60 minutes before starting the migration or until they accept to start early");
        var result = await NotifyActiveUsersOfInProgressRunbookAsync(runbook, stoppingToken);
        if (result) return true;
        return false;
    }

    private async Task<bool> NotifyActiveUsersOfInProgressRunbookAsync(Runbook runbook, CancellationToken stoppingToken)
    {
        var shouldShow = true;
        var inProgressProcesses = new List<(Process, int)>();
        try
        {
            inProgressProcesses = _actionProcessControl.FindProcesses(
                $"-migration-start-warning {runbook.Id}",
                exception =>
                {
                    shouldShow = false;
                    _logger.ReportError(exception, "Error trying to notify user");
                });
            // Returns false only when the error callback fired and no warning process was found.
            // Otherwise any processes that were found are still waited on.
            if (shouldShow == false)
            {
                if (inProgressProcesses.Count == 0)
                {
                    return false;
                }
            }

            _logger.ReportInfo("Notifying users of migration in progress.");
            // Polls every two seconds until every warning process has exited. An empty list breaks
            // out on the first pass and returns true.
            while (true)
            {
                var allProcessesExited = true;
                foreach (var process in inProgressProcesses)
                {
                    var inProgressMessageProcess = process.Item1;
                    var userSessionId = process.Item2;
                    if (inProgressMessageProcess.HasExited == false)
                    {
                        allProcessesExited = false;
                    }
                    else
                    {
                        // As soon as a session's warning closes, that session gets its in-progress
                        // message. SetRetryCount's dictionary check keeps repeat passes from
                        // starting another.
                        SetRetryCount(runbook, userSessionId);
                    }
                }

                if (allProcessesExited) break;

                // Cancelling the token makes this delay throw. The finally block below still runs
                // before the exception reaches the caller.
                await Task.Delay(TimeSpan.FromSeconds(2), stoppingToken);
            }
        }
        finally
        {
            // Kills every warning process, whether the wait ended normally, by cancellation or by
            // an exception. Processes that have already exited throw, and those errors are
            // ignored.
            inProgressProcesses.ForEach(x =>
            {
                try
                {
                    x.Item1.Kill();
                }
                catch (Exception)
                {
                    // ignored
                }
            });
        }

        return true;
    }

    /// <summary>
    /// Used as the error callback for every in-progress message start. Failures are logged as
    /// warnings and do not stop the caller.
    /// </summary>
    private void ShowInProgressMessage(Exception obj)
    {
        _logger.ReportWarning(obj, "Error trying to show in-progress message to user");
    }
}
