// Stand-in for System.ServiceProcess.ServiceController as the tray application (009) uses it: the
// status of the Migration Agent's Windows service. Mono does not implement service control on Linux
// and there is no service control manager. The Migration Agent serves the tray pipe while it runs,
// so that is what is checked: the pipe's socket takes a connection -> Running; the socket is there
// but nothing listens (left by a stopped agent) -> Stopped; no socket -> the service is not found
// (InvalidOperationException, as ServiceController throws for a missing service).
// Its namespace puts it before System.ServiceProcess.ServiceController for the Monitor and
// ServiceControl classes. Like the real one, Status is read once and kept until Refresh().
using System;
using System.IO;
using System.ServiceProcess;
using Grpc.Core;
using GrpcDotNetNamedPipes;
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.Configuration;

namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.AgentService;

public class ServiceController
{
    private ServiceControllerStatus? _status;

    public ServiceController(string name)
    {
        ServiceName = name;
    }

    public string ServiceName { get; }

    public ServiceControllerStatus Status
    {
        get
        {
            if (_status == null)
            {
                var socket = PipePath.Socket(Constants.PipeName);
                if (!File.Exists(socket))
                    throw new InvalidOperationException($"Service {ServiceName} was not found on computer '.'.");
                var channel = new Channel("unix:" + socket, ChannelCredentials.Insecure);
                try
                {
                    channel.ConnectAsync(DateTime.UtcNow.AddSeconds(1)).Wait();
                    _status = ServiceControllerStatus.Running;
                }
                catch (AggregateException)
                {
                    _status = ServiceControllerStatus.Stopped;
                }
                finally
                {
                    channel.ShutdownAsync().Wait();
                }
            }
            return _status.Value;
        }
    }

    public void Refresh()
    {
        _status = null;
    }
}
