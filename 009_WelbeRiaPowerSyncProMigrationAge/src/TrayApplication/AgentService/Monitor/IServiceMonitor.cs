/*
 * Contract for polling a Windows service. Each poll produces ServiceStatusArgs; when ServiceFound
 * is false, the implementation leaves Status null.
 */
using System;
using System.ServiceProcess;

namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.AgentService.Monitor;

public interface IServiceMonitor
{
    event EventHandler<ServiceStatusArgs>? StatusUpdated;
    event EventHandler<System.Exception>? ErrorOccurred;
    event EventHandler? MonitoringStopped;

    ServiceControllerStatus Status { get; }
    void StartMonitoring();
    void StopMonitoring();
}

public class ServiceStatusArgs : EventArgs
{
    public ServiceControllerStatus? Status { get; set; }
    public bool ServiceFound { get; set; }
}
