/*
 * Serves the migration agent to a tray application over gRPC, with calls to request an activity,
 * to stream the agent's state and to set that state. The latest state is cached in _lastState: it
 * is seeded from CurrentState at construction and then updated by the agent's StateChanged event,
 * and the stream reads this cache instead of querying the agent. Requesting an activity sets the
 * auto-signup choice, clears a snooze value from every user hive, and then cancels the shared
 * action-trigger token source to signal that an activity was asked for.
 */
using GrpcDotNetNamedPipes;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.MigrationAgent.AgentService;

namespace Migration
{
    public class AgentPipeService : MigrationAgentPipesService.MigrationAgentPipesServiceBase
    {
        private readonly ILogger _logger;
        private readonly IStateful _agentService;
        private readonly IMigrationSettings _migrationSettings;
        private readonly ShutdownTokens _shutdownTokens;
        /// <summary>
        /// Stays null until the agent reports a state; while it has no value, StreamStatus writes
        /// nothing.
        /// </summary>
        private AgentService.State? _lastState;

        public AgentPipeService(IStateful agentService, IMigrationSettings migrationSettings, ShutdownTokens shutdownTokens, ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("Migration Agent Named Pipes Service");
            this._agentService = agentService;
            this._migrationSettings = migrationSettings;
            this._shutdownTokens = shutdownTokens;
            _agentService.StateChanged += AgentService_StateChanged;
            _lastState = _agentService.CurrentState;
        }

        private void AgentService_StateChanged(object? sender, AgentService.State e)
        {
            try
            {
                _lastState = e;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error on State Changed");
            }
        }

        public override Task<EmptyMessage> RequestActivity(MigrationAgentActivityRequest request, Grpc.Core.ServerCallContext context)
        {
            try
            {

                if (context.RequestHeaders.Any(a => a.Key == "caller-identity"))
                {
                    _logger.LogInformation($"Tray Application requested {request.Activity} from {context.RequestHeaders.First(a => a.Key == "caller-identity").Value}");
                }

                // The flag is true only when Activity is the enum's default value or Migratenow;
                // any other activity passes false.
                _migrationSettings.AutoSignup(request.Activity == default(AgentService.ActivityType) || request.Activity == AgentService.ActivityType.Migratenow);

                // Delete migration snooze notification

                using (var users = Registry.Users)
                {
                    var subKeyNames = users.GetSubKeyNames();
                    // Walks every hive loaded under HKEY_USERS, so each signed-in user's snooze
                    // value is removed, not only the caller's.
                    foreach (var sid in subKeyNames)
                    {
                        using (var sidKey = users.OpenSubKey(sid, true))
                        {
                            using (var migrationKey = sidKey.OpenSubKey($"SOFTWARE\\WelbeRia\\Migration Agent", true))
                            {
                                if (migrationKey != null)
                                {
                                    // Passing false means a missing value is not an error, and the
                                    // log line below is written whether or not the value existed.
                                    migrationKey.DeleteValue("RunbookAvailableNotificationSnoozeTime", false);
                                    _logger.LogInformation($"Deleting SOFTWARE\\WelbeRia\\Migration Agent\\RunbookAvailableNotificationSnoozeTime");
                                }
                            }
                        }
                    }
                }


                var cts = _shutdownTokens.ActionTriggerTokenSource;
                // The cancellation itself is the signal to whatever holds this token; cancelling a
                // source that is already cancelled has no further effect.
                cts.Cancel();

            }
            catch (Exception ex)
            {
                // Any failure is only logged, and the client still receives an empty reply.
                _logger.LogError(ex, $"Error in RequestActivity with {request?.Activity}");
            }

            return Task.FromResult(new EmptyMessage());
        }

        public override async Task StreamStatus(MigrationAgentStatusRequest request, Grpc.Core.IServerStreamWriter<MigrationAgentStatusResponse> responseStream, Grpc.Core.ServerCallContext context)
        {
            if (context.RequestHeaders.Any(a => a.Key == "caller-identity"))
            {
                _logger.LogInformation($"Tray Application requested status from {context.RequestHeaders.First(a => a.Key == "caller-identity").Value}");
            }

            try
            {
                // The token is checked once per cycle and Task.Delay is not given it, so after the
                // client disconnects the loop can run for up to five more seconds.
                while (!context.CancellationToken.IsCancellationRequested)
                {
                    if (_lastState.HasValue)
                    {
                        // The cached state is resent every cycle even when it hasn't changed, so
                        // clients get a five-second heartbeat.
                        await responseStream.WriteAsync(new MigrationAgentStatusResponse()
                        {
                            CurrentState = _lastState.Value,
                        });
                    }

                    await Task.Delay(5000);
                }
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation("StreamStatus Cancelled");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error streaming status");
            }
        }

        public override Task<EmptyMessage2> RequestStatusChange(StateMessage request, Grpc.Core.ServerCallContext context)
        {
            // There is no try block here, so an exception from the setter goes back to the gRPC
            // caller.
            _agentService.CurrentState = request.State;

            return Task.FromResult(new EmptyMessage2());
        }
    }
}
