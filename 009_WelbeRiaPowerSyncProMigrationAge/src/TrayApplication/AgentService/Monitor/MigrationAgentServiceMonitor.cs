/*
 * Polls the configured Windows service on a background loop. Each pass refreshes the controller
 * and raises StatusUpdated. An InvalidOperationException means the service is missing and is
 * reported as ServiceFound false. Other errors raise ErrorOccurred and the loop carries on.
 * StopMonitoring cancels the delay, which ends the loop and raises MonitoringStopped.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.Configuration;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.AgentService.Monitor;

public class MigrationAgentServiceMonitor : ServiceController, IServiceMonitor
{
    private readonly TrayApplicationConfig _config;
    private readonly Microsoft.Extensions.Logging.ILogger<MigrationAgentServiceMonitor> _logger;
    private CancellationTokenSource? _monitoringTokenSource;

    public event EventHandler<ServiceStatusArgs>? StatusUpdated;
    public event EventHandler<Exception>? ErrorOccurred;
    public event EventHandler? MonitoringStopped;

    public MigrationAgentServiceMonitor(
        TrayApplicationConfig config,
        Microsoft.Extensions.Logging.ILoggerFactory loggerFactory) : base(config.ServiceName)
    {
        _config = config;
        _logger = loggerFactory.CreateLogger<MigrationAgentServiceMonitor>();
    }

    public async void StartMonitoring()
    {
        // Only one loop may run at a time; StopMonitoring sets the source back to null, which
        // allows a later restart.
        if (_monitoringTokenSource != null)
            throw new InvalidOperationException("Monitoring is already in progress.");

        _monitoringTokenSource = new CancellationTokenSource();
        var token = _monitoringTokenSource.Token;

        await Task.Run(async () =>
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // ServiceController caches Status until Refresh is called, so without this
                        // every poll would report the first value read.
                        Refresh();
                        StatusUpdated?.Invoke(this, new ServiceStatusArgs { ServiceFound = true, Status = this.Status });
                    }
                    catch (InvalidOperationException)
                    {
                        // ServiceController throws InvalidOperationException when no service with
                        // that name exists, so this is reported as "not found" rather than as an
                        // error.
                        StatusUpdated?.Invoke(this, new ServiceStatusArgs { ServiceFound = false });
                    }
                    catch (Exception ex)
                    {
                        ErrorOccurred?.Invoke(this, ex);
                    }

                    // Task.Delay takes milliseconds, so an interval of 5000 means about one poll
                    // every five seconds plus the time the poll itself takes. Cancelling during
                    // the delay throws TaskCanceledException, which exits the loop.
                    await Task.Delay(_config.ServicePollingInterval, token);
                }
            }
            catch (TaskCanceledException) { }
            finally
            {
                // Raised on every way out of the loop, whether by cancellation or by any other
                // exception.
                MonitoringStopped?.Invoke(this, EventArgs.Empty);
            }
        }, token);
    }

    public void StopMonitoring()
    {
        _logger.LogInformation("Stopping Service Monitoring");
        if (_monitoringTokenSource != null)
        {
            _monitoringTokenSource.Cancel();
            _monitoringTokenSource.Dispose();
            _monitoringTokenSource = null;
        }
    }

    public void Dispose()
    {
        StopMonitoring();
    }
}
