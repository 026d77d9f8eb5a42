/*
 * Runs the migration agent as a hosted background worker that registers the agent, then repeatedly
 * requests runbooks and waits for the next trigger until the host stops. ExecuteAsync drives this
 * flow. It flushes the topic client, retries registration every four hours, then loops through
 * RequestRunbooksAsync and WaitForTriggerAsync with a fresh linked token on each pass. The account
 * store's auto-refresh flag, expiry and timeout decide when runbooks are fetched. The agent state
 * moves between Busy, Waiting, Idle and Notregistered as the flow proceeds. An hourly timer
 * started in the constructor resets the topic client whenever the account store is not enabled and
 * the agent is not shutting down.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.MigrationAgent;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Migration
{
    [HostedService]
    public class SourceTypeI : BackgroundService
    {
        private readonly IConfiguration _configuration;
        private readonly ILoggingContext _logger;
        private readonly IAccountStore _accountStore;
        private readonly IShutdownState _shutdownState;
        private readonly IAgentLifecycle _agentLifecycle;
        private readonly ITopicClient _topicClient;
        private readonly ITaskDelayer _taskDelayer;
        private readonly IStateful _agentState;
        private readonly ShutdownTokens _shutdownTokens;
        private readonly IMigrationSettings _migrationSettings;
        /// <summary>
        /// Created enabled and auto-resetting in the constructor, so it fires every hour from
        /// construction onward, independently of ExecuteAsync.
        /// </summary>
        private readonly System.Timers.Timer _listenRetryTimer;
        private readonly IElapsedClock _elapsedClock;
        private readonly IRetryableOperation _retryableOperation;
        /// <summary>
        /// Passed to GetTimeoutAsync as the default when asking the account store how long to wait
        /// before the next runbook request.
        /// </summary>
        private static readonly TimeSpan DefaultRunbookInterval = TimeSpan.FromDays(1);
        private static readonly TimeSpan ListenRetryInterval = TimeSpan.FromHours(1);

        // constructor
        public SourceTypeI(
            IConfiguration configuration,
            Microsoft.Extensions.Logging.ILoggerFactory loggerFactory,
            IAccountStore accountStore,
            IShutdownState shutdownState,
            IScheduledJob scheduledJob,
            IAgentLifecycle agentLifecycle,
            ITopicClient topicClient,
            ITaskDelayer taskDelayer,
            IStateful agentState,
            ShutdownTokens shutdownTokens,
            IMigrationSettings migrationSettings,
            IElapsedClock elapsedClock,
            IRetryableOperation retryableOperation)
        {
            _logger = new MigrationAgent2(
                loggerFactory.CreateLogger("Migration Agent"), scheduledJob);
            _configuration = configuration;
            _accountStore = accountStore;
            _shutdownState = shutdownState;
            // The scheduled job must also implement ILogReporter, otherwise this cast throws
            // InvalidCastException and construction fails.
            _shutdownState.AgentLogger = (ILogReporter)scheduledJob;
            _agentLifecycle = agentLifecycle;
            _topicClient = topicClient;
            _taskDelayer = taskDelayer;
            _agentState = agentState;
            _shutdownTokens = shutdownTokens;
            _migrationSettings = migrationSettings;
            _listenRetryTimer = new System.Timers.Timer()
                { AutoReset = true, Enabled = true, Interval = ListenRetryInterval.TotalMilliseconds };
            // With no synchronizing object, Elapsed is raised on a thread-pool thread, so the
            // handler can run alongside ExecuteAsync.
            _listenRetryTimer.Elapsed +=
                new System.Timers.ElapsedEventHandler(OnListenRetryTimerElapsed);
            _elapsedClock = elapsedClock;
            _retryableOperation = retryableOperation;
        }

        // Methods
        public override Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.ReportInfo("Migration Agent worker is starting");
            // Start the service
            return base.StartAsync(cancellationToken);
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.ReportInfo("Migration Agent worker is stopping");
            return base.StopAsync(cancellationToken);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Delay setup of agent until directly after service has fully started
            await Task.Yield();
            _topicClient.Flush(_accountStore,
                stoppingToken);
            // An already registered agent turns off auto-refresh and connects at once, and the
            // registration loop below is skipped because its condition is false from the start.
            if (_shutdownState.IsRegistered())
            {
                _accountStore.SetAutoRefresh(false);
                _topicClient
                    .Connect(); //Start listening as agent is already registered
            }

            while (!_shutdownState.IsRegistered() &&
                   !stoppingToken.IsCancellationRequested)
            {
                // Each attempt gets a new linked source, so either a ShutdownTokens signal or the
                // host's stopping token can cut the four-hour wait short.
                var registerSource =
                    _shutdownTokens.LinkTokenSource(stoppingToken);
                var registerToken = registerSource.Token;
                _logger.ReportInfo("Attempting register.");
                // A successful registration leaves the loop at once, without setting a state or
                // waiting.
                if (_shutdownState.Register(null, false, registerToken))
                {
                    break;
                }

                _agentState.CurrentState =
                    AgentService.State.Notregistered;
                // Cancellation during the wait is swallowed, so the loop condition decides whether
                // to try again or stop.
                try
                {
                    _logger.ReportInfo(
                        $@"Waiting 4 hours until next register attempt.");
                    await _taskDelayer.DelayForRealTime(TimeSpan.FromHours(4), registerToken);
                }
                catch (OperationCanceledException)
                {
                }
            }

            _retryableOperation.Retry();

            // Each pass requests runbooks and then waits for the next trigger. A false request
            // result restarts the pass straight away, since in the error case RequestRunbooksAsync
            // has already paused 30 minutes. A false result from WaitForTriggerAsync ends the
            // loop.
            while (!stoppingToken.IsCancellationRequested)
            {
                var runSource =
                    _shutdownTokens.LinkTokenSource(stoppingToken);
                var runToken = runSource.Token;
                var requested =
                    await RequestRunbooksAsync(runToken);
                if (!requested)
                {
                    continue;
                }

                var isCancelled = stoppingToken.IsCancellationRequested;
                if (isCancelled ||
                    !await WaitForTriggerAsync(runToken))
                {
                    break;
                }
            }

            _logger.ReportInfo("Migration Agent worker has finished");
        }

        /// <summary>
        /// Turns auto-refresh off while deciding and, unless cancelled, turns it on again at the
        /// end; it returns true on success or when the store has expired, and false after an
        /// exception.
        /// </summary>
        private async Task<bool> RequestRunbooksAsync(CancellationToken cancellationToken)
        {
            try
            {
                _accountStore.SetAutoRefresh(false);
                // An expired store returns straight away, skipping the reset, the random wait and
                // re-enabling auto-refresh.
                if (_accountStore.HasExpired())
                {
                    return true;
                }

                _accountStore.Reset();
                // Random.Next excludes its upper bound, so a MaxWaitTime of 60 gives 0 to 59
                // seconds; a missing key yields null, ToString then throws, and the catch below
                // handles it.
                var randomWait =
                    TimeSpan.FromSeconds(new Random().Next(0,
                        Convert.ToInt32(_configuration["MaxWaitTime"].ToString())));
                if (!_migrationSettings.ForceRunbook &&
                    IsWithinWindow(_accountStore.GetExpiryTime(), randomWait))
                {
                    _agentState.CurrentState = AgentService.State.Waiting;
                    _logger.ReportInfo(
                        "Waiting {0} seconds to get latest runbook.", randomWait.TotalSeconds);
                    await _taskDelayer.DelayForRealTime(randomWait, cancellationToken);
                    _agentState.CurrentState = AgentService.State.Busy;
                }

                _logger.ReportInfo(
                        "Worker requesting runbooks: {0}.", DateTimeOffset.Now);
                if (!cancellationToken.IsCancellationRequested)
                {
                    _accountStore.SetAutoRefresh(true);
                    // Only a read-only store restarts the elapsed clock that later caps the wait
                    // in WaitForTriggerAsync.
                    if (_accountStore.IsReadOnly)
                    {
                        _elapsedClock.Reset();
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                //If Agent has been stopped don't log exception
                if (cancellationToken.IsCancellationRequested &&
                    e is TaskCanceledException)
                    return false;
                // Any other failure is logged and followed by a 30-minute pause before the
                // caller's next pass.
                _logger.ReportError(e, "Error retrieving latest runbooks.");
                await _taskDelayer.DelayForRealTime(TimeSpan.FromMinutes(30), cancellationToken);
                return false;
            }
        }

        /// <summary>
        /// True only when an expiry is known and the current time is still before expiry plus
        /// extraWait; for example, expiry 10:00, a 90-second wait and a current time of 10:01 give
        /// true.
        /// </summary>
        private bool IsWithinWindow(DateTimeOffset? expiryTime,
            TimeSpan extraWait)
        {
            if (!expiryTime.HasValue)
            {
                return false;
            }

            var windowEnd = expiryTime.Value.Add(extraWait);
            return DateTime.Now < windowEnd;
        }

        /// <summary>
        /// Returns false only when the agent lifecycle or ConfigFlags reports shutdown, which ends
        /// the main loop; otherwise it delays and returns true.
        /// </summary>
        private async Task<bool> WaitForTriggerAsync(CancellationToken cancellationToken)
        {
            // Five minutes remains the wait if GetTimeoutAsync throws anything other than a
            // cancellation.
            var waitTime = TimeSpan.FromMinutes(5);
            try
            {
                _agentState.CurrentState = AgentService.State.Busy;
                var timeout =
                    await _accountStore.GetTimeoutAsync(DefaultRunbookInterval, cancellationToken);
                waitTime = timeout;
                _agentState.CurrentState = AgentService.State.Idle;
            }
            catch (Exception ex)
            {
                var isCancelled = cancellationToken.IsCancellationRequested;
                if (isCancelled &&
                    ex is TaskCanceledException) return true;
                _logger.ReportError(ex, ex.Message);
            }

            if (_agentLifecycle.IsShuttingDown || ConfigFlags.IsStopping)
            {
                return false;
            }

            // The wait is capped at the clock's elapsed value, so a one-day timeout with three
            // hours elapsed becomes a three-hour wait.
            var elapsed =
                _elapsedClock.GetElapsed();
            if (elapsed <
                waitTime)
            {
                waitTime = elapsed;
            }

            // A zero wait logs nothing, though the delay below still runs with zero.
            if (waitTime != TimeSpan.Zero)
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    // The %d, %h and %m custom formats print the days, hours and minutes
                    // components, so one day, two hours and thirty minutes logs "Waiting 1 days, 2
                    // hours and 30 minutes".
                    if (waitTime.Days > 0)
                    {
                        _logger.ReportInfo(
                            $"Waiting {waitTime:%d} days, {waitTime:%h} hours and {waitTime:%m} minutes until looking for next runbooks.");
                    }
                    else
                    {
                        _logger.ReportInfo(
                            $"Waiting {waitTime:%h} hours and {waitTime:%m} minutes until looking for next runbooks.");
                    }

                    _agentState.CurrentState = AgentService.State.Waiting;
                }
            }

            // A cancelled delay is swallowed and still returns true, and the main loop then
            // rechecks the stopping token.
            try
            {
                _agentState.CurrentState = AgentService.State.Waiting;
                await _taskDelayer.DelayForRealTime(waitTime, cancellationToken);
            }
            catch (TaskCanceledException)
            {
            }
            return true;
        }

        /// <summary>
        /// Does nothing while shutting down or while the account store is enabled; otherwise it
        /// resets the topic client and discards any exception so nothing escapes on the timer
        /// thread.
        /// </summary>
        private void OnListenRetryTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_agentLifecycle.IsShuttingDown || _accountStore.IsEnabled)
            {
                return;
            }
            // Listening failed for some reason - retry
            try
            {
                _topicClient.Reset();
            }
            catch (Exception)
            {
            }
        }
    }
}
