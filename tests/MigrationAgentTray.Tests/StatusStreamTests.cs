using Grpc.Core;
using GrpcDotNetNamedPipes;
using WelbeRia.PowerSyncPro.MigrationAgent.AgentService;
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.AgentService.Monitor;
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.Configuration;
using Xunit;

namespace MigrationAgentTray.Tests;

public class StatusStreamTests
{
    private class AgentPipes : MigrationAgentPipesService.MigrationAgentPipesServiceBase
    {
        public string? Caller;

        public override async Task StreamStatus(MigrationAgentStatusRequest request, IServerStreamWriter<MigrationAgentStatusResponse> responseStream, ServerCallContext context)
        {
            Caller = context.RequestHeaders.GetValue("caller-identity");
            foreach (var state in new[] { State.Busy, State.Notregistered })
                await responseStream.WriteAsync(new MigrationAgentStatusResponse { CurrentState = state });
            await Task.Delay(Timeout.Infinite, context.CancellationToken);
        }
    }

    [Fact]
    public async Task TrayReceivesTheAgentStatesStreamedOverThePipe()
    {
        // A pipe of its own: the pipe name is fixed, so the socket goes in a fresh temp folder.
        Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateTempSubdirectory().FullName + "/");
        var service = new AgentPipes();
        var server = new NamedPipeServer(Constants.PipeName, new NamedPipeServerOptions());
        MigrationAgentPipesService.BindService(server.ServiceBinder, service);
        server.Start();

        var states = new List<State>();
        var received = new TaskCompletionSource();
        var monitor = new MigrationAgentServiceStatusMonitor(new TrayApplicationConfig());
        monitor.ErrorOccurred += (_, e) => received.TrySetException(e);
        monitor.StatusUpdated += (_, e) => { states.Add(e.Status); if (states.Count == 2) received.TrySetResult(); };
        using var cts = new CancellationTokenSource();
        monitor.StartMonitoring(cts);

        await received.Task.WaitAsync(TimeSpan.FromSeconds(20));
        cts.Cancel();
        server.Kill();

        Assert.Equal(new[] { State.Busy, State.Notregistered }, states);
        Assert.Equal(Environment.UserName, service.Caller);
    }
}
