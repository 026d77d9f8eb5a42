/*
 * Turns two monitors into the events the tray consumes. One monitor polls the Windows service; the
 * other streams agent states over a gRPC named pipe. StartMonitoring subscribes the handlers and
 * starts the service poll. Whenever the service is seen running, HandleServiceRunning opens the
 * status stream if it is not already open. Each streamed state becomes a TrayApplicationStatus
 * flag set raised through MonitoringStatus_Updated, while a missing or stopped service reduces the
 * flags to ApplicationAvailable. The fields _serviceFound, ServiceStatus and _state hold the
 * previous values, so transitions can be told apart from repeated reports.
 */
using System;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.AgentService.Monitor;

public interface IMigrationAgentMonitoringEventSink
{
    event EventHandler<TrayApplicationStatusArgs> MonitoringStatus_Updated;
    event EventHandler<System.Exception> MonitoringStatus_Error;
    event EventHandler<string> MonitoringStatus_Information;
    void StartMonitoring();
}

public class MigrationAgentMonitoringEventSink : IMigrationAgentMonitoringEventSink
{
    private readonly IServiceMonitor _serviceMonitor;
    private readonly IMigrationAgentServiceStatusMonitor _serviceStatusMonitor;
    private readonly Microsoft.Extensions.Logging.ILogger _logger;
    /// <summary>
    /// Created once and passed to every start of the status stream, so a restart after an error
    /// reuses this same source.
    /// </summary>
    private System.Threading.CancellationTokenSource? _monitoringTokenSource = new System.Threading.CancellationTokenSource();
    private bool _monitorStarted = false;
    /// <summary>
    /// Last agent state received; it is compared only to decide whether the flag update is worth
    /// logging.
    /// </summary>
    private MigrationAgent.AgentService.State _state;
    public System.ServiceProcess.ServiceControllerStatus? ServiceStatus { get; private set; }

    public MigrationAgent.AgentService.State MigrationAgentStatus { get; private set; }

    public event EventHandler<TrayApplicationStatusArgs>? MonitoringStatus_Updated;
    public event EventHandler<Exception>? MonitoringStatus_Error;
    public event EventHandler<string>? MonitoringStatus_Information;

    /// <summary>
    /// Starts true, so a first poll that cannot find the service counts as a transition and raises
    /// the "not found" error once; further not-found polls stay silent until the service reappears.
    /// </summary>
    private bool _serviceFound = true;

    public MigrationAgentMonitoringEventSink(IServiceMonitor serviceMonitor, IMigrationAgentServiceStatusMonitor serviceStatusMonitor, Microsoft.Extensions.Logging.ILogger<MigrationAgentMonitoringEventSink> logger)
    {
        _serviceMonitor = serviceMonitor;
        _serviceStatusMonitor = serviceStatusMonitor;
        _logger = logger;
    }

    /// <summary>
    /// The handlers are attached before polling begins so the first poll result, raised from a
    /// background task, already reaches them.
    /// </summary>
    public void StartMonitoring()
    {
        //Hook into events
        _serviceMonitor.StatusUpdated += _serviceMonitor_StatusUpdated;
        _serviceStatusMonitor.StatusUpdated += _serviceStatusMonitor_StatusUpdated;
        _serviceStatusMonitor.ErrorOccurred += _serviceStatusMonitor_ErrorOccurred;

        _serviceMonitor.StartMonitoring();
    }

    /// <summary>
    /// Runs on the status stream's background task, so the sleep blocks that task rather than the
    /// UI. The error is surfaced, and the stream reopened, only when the service is running. The
    /// status monitor has already cleared Monitoring, which lets HandleServiceRunning start a new
    /// stream. The error is logged in every case.
    /// </summary>
    private void _serviceStatusMonitor_ErrorOccurred(object? sender, Exception e)
    {
        // Add a short delay to ensure the service status is updated correctly before we attempt to retrieve flags.
        // This prevents a race condition where the error event is triggered before the service is fully up and running.
        System.Threading.Thread.Sleep(1000);

        if(_serviceMonitor.Status == System.ServiceProcess.ServiceControllerStatus.Running)
        {
            //Only report an error if the service is in a running state.
            MonitoringStatus_Error?.Invoke(this, e);
            HandleServiceRunning();
        }

        _logger.LogError(e, $"Error from Service Status Monitor with status {_serviceMonitor.Status}");
    }

    private void _serviceStatusMonitor_StatusUpdated(object? sender, MigrationAgentStatusArgs e)
    {
        // Starts from all four flags and clears those that do not apply to the reported state.
        // Busy leaves ApplicationAvailable only. Waiting leaves FetchRunbooks and
        // ApplicationAvailable. Notregistered leaves ApplicationAvailable and NotRegistered. Idle
        // leaves FetchRunbooks, MigrateNow and ApplicationAvailable. A state value not listed
        // keeps all four.
        TrayApplicationStatus flags = TrayApplicationStatus.FetchRunbooksAvailable | TrayApplicationStatus.MigrateNowAvailable | TrayApplicationStatus.ApplicationAvailable | TrayApplicationStatus.NotRegistered;

        if(e.Status == MigrationAgent.AgentService.State.Busy)
        {
            flags &= ~TrayApplicationStatus.FetchRunbooksAvailable;
            flags &= ~TrayApplicationStatus.MigrateNowAvailable;
            flags &= ~TrayApplicationStatus.NotRegistered;
        }

        if (e.Status == MigrationAgent.AgentService.State.Waiting)
        {
            flags &= ~TrayApplicationStatus.MigrateNowAvailable;
            flags &= ~TrayApplicationStatus.NotRegistered;
        }

        if (e.Status == MigrationAgent.AgentService.State.Notregistered)
        {
            flags &= ~TrayApplicationStatus.FetchRunbooksAvailable;
            flags &= ~TrayApplicationStatus.MigrateNowAvailable;
        }

        if (e.Status == MigrationAgent.AgentService.State.Idle)
        {
            flags &= ~TrayApplicationStatus.NotRegistered;
        }

        // The update is raised for every streamed message, but the log line is written only when
        // the state differs from the previous one.
        MonitoringStatus_Updated?.Invoke(this, new TrayApplicationStatusArgs { TrayApplicationStatus = flags });
        if (_state != e.Status)
        {
            _logger.LogInformation($"Migration Agent Status Update {e.Status} setting Flags {flags}");
        }

        _state = e.Status;
    }

    /// <summary>
    /// While the service is absent, only the first missing report does anything. While it is
    /// present, every poll goes through HandleServiceStatusUpdate, which filters out repeated
    /// statuses.
    /// </summary>
    private void _serviceMonitor_StatusUpdated(object? sender, ServiceStatusArgs e)
    {
        if (!e.ServiceFound)
        {
            if (_serviceFound != e.ServiceFound)
            {
                HandleServiceNotFound();
            }
        }
        else
        {
            HandleServiceStatusUpdate(e);
        }

        _serviceFound = e.ServiceFound;
    }

    /// <summary>
    /// ServiceStatus starts null, so the first poll that finds the service always acts. After that,
    /// only a change of status acts: a switch to Running opens the stream, and a switch to any
    /// other status hides the agent actions.
    /// </summary>
    private void HandleServiceStatusUpdate(ServiceStatusArgs e)
    {
        if (ServiceStatus != e.Status)
        {
            ServiceStatus = e.Status;

            if (e.Status == System.ServiceProcess.ServiceControllerStatus.Running)
            {
                HandleServiceRunning();
            }
            else
            {
                HandleServiceNotRunning();
            }
        }
    }

    /// <summary>
    /// Only ApplicationAvailable is kept, which hides all three agent actions in the tray menu.
    /// </summary>
    private void HandleServiceNotFound()
    {
        MonitoringStatus_Error?.Invoke(this, new Exception("Service not found"));
        MonitoringStatus_Updated?.Invoke(this, new TrayApplicationStatusArgs { TrayApplicationStatus = TrayApplicationStatus.ApplicationAvailable });
    }

    private void HandleServiceNotRunning()
    {
        MonitoringStatus_Information?.Invoke(this, "PowerSyncPro Migration Agent Not Running!");
        MonitoringStatus_Updated?.Invoke(this, new TrayApplicationStatusArgs { TrayApplicationStatus = TrayApplicationStatus.ApplicationAvailable });
    }

    /// <summary>
    /// The Monitoring check stops a second stream from opening when both a Running transition and
    /// error recovery reach this method.
    /// </summary>
    private void HandleServiceRunning()
    {
        MonitoringStatus_Information?.Invoke(this, "PowerSyncPro Migration Agent Running!");

        if (!_serviceStatusMonitor.Monitoring)
        {
            _serviceStatusMonitor.StartMonitoring(_monitoringTokenSource);
        }
    }
}
