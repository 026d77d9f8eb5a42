/*
 * Hosts the agent's gRPC service over a named pipe. The constructor builds the pipe's access rules
 * and server, then binds an AgentPipeService that shares the same state, settings and shutdown
 * tokens. StartAsync marks the agent Busy and starts listening, and StopAsync kills the server.
 * ExecuteAsync does no work, since the pipe server runs by itself once started.
 */
namespace Migration;

using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using GrpcDotNetNamedPipes;
using WelbeRia.PowerSyncPro.MigrationAgent.AgentService;
using WelbeRia.PowerSyncPro.MigrationAgent;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
[HostedService]
public class NamedPipeServiceHostWorker : BackgroundService
{
    private readonly NamedPipeServer namedPipeServer;
    private readonly AgentPipeService agentPipeService;
    private readonly ILogger logger;
    private readonly IStateful statefulService;
    public NamedPipeServiceHostWorker(IStateful stateful, IMigrationSettings migrationSettings, ShutdownTokens shutdownTokens, ILoggerFactory loggerFactory)
    {
        logger = loggerFactory.CreateLogger("NamedPipeServiceHostWorker");
        statefulService = stateful;

        // Pipe ACLs are Windows-only; elsewhere the stand-in's socket has no ACL.
        var pipeSecurity = OperatingSystem.IsWindows() ? new PipeSecurity() : null;
        if (pipeSecurity != null)
        {
        // Callers whose token carries the Network group, meaning remote logons, are denied
        // outright, while local authenticated users get read and write access below.
        pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.FullControl, AccessControlType.Deny));
        pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
        using (var serviceIdentity = WindowsIdentity.GetCurrent())
        {
            // The service's own account gets full control; the identity is disposed once its SID
            // has been placed in the rule.
            pipeSecurity.AddAccessRule(new PipeAccessRule(serviceIdentity.User, PipeAccessRights.FullControl, AccessControlType.Allow));
        }
        }
        var serverOptions = new NamedPipeServerOptions
        {
            CurrentUserOnly = false,
            PipeSecurity = pipeSecurity
        };
        namedPipeServer = new NamedPipeServer("PSP_MA_TRAY_PIPE", serverOptions);
        agentPipeService = new AgentPipeService(stateful, migrationSettings, shutdownTokens, loggerFactory);

        MigrationAgentPipesService.BindService(namedPipeServer.ServiceBinder, agentPipeService);
    }
    public override Task StartAsync(CancellationToken stoppingToken)
    {
        // Busy is set before the server starts, so the first client call already sees that state.
        statefulService.CurrentState = AgentService.State.Busy;
        logger.LogInformation("Named Pipes Service Start");
        namedPipeServer.Start();
        return base.StartAsync(stoppingToken);
    }
    public override Task StopAsync(CancellationToken cancellationToken)
    {
        // base.StopAsync is not called; ExecuteAsync finished at once, so there is nothing to wait
        // for.
        namedPipeServer.Kill();
        logger.LogInformation("Killing Named Pipes Server in StopAsync");
        return Task.CompletedTask;
    }
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        return Task.CompletedTask;
    }
}
