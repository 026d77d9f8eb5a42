using Grpc.Core;
using GrpcDotNetNamedPipes;
using Microsoft.Extensions.Logging.Abstractions;
using Migration;
using WelbeRia.PowerSyncPro.MigrationAgent.AgentService;

namespace WelbeRia.PowerSyncPro.MigrationAgent.Tests;

public class TrayPipeTests
{
    [Fact]
    public async Task TrayReadsTheAgentStateAndItsRequestsWakeTheAgent()
    {
        var temp = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("TMPDIR", temp);
        Environment.SetEnvironmentVariable("WINDOWSHOST_REGISTRY_DIR", temp);
        var state = new AgentStatusService();
        var settings = new RunOptions();
        var tokens = new ActionTriggerSession();
        var loop = tokens.LinkTokenSource(CancellationToken.None);
        var worker = new NamedPipeServiceHostWorker(state, settings, tokens, NullLoggerFactory.Instance);
        await worker.StartAsync(CancellationToken.None);
        try
        {
            state.CurrentState = State.Waiting;
            var client = new MigrationAgentPipesService.MigrationAgentPipesServiceClient(new NamedPipeChannel(".", "PSP_MA_TRAY_PIPE"));
            var headers = new Metadata { { "caller-identity", "tester" } };

            using var call = client.StreamStatus(new MigrationAgentStatusRequest(), headers);
            Assert.True(await call.ResponseStream.MoveNext(CancellationToken.None));
            Assert.Equal(State.Waiting, call.ResponseStream.Current.CurrentState);

            await client.RequestActivityAsync(new MigrationAgentActivityRequest { Activity = ActivityType.Migratenow }, headers);
            Assert.True(settings.ForceRunbook);
            Assert.True(settings.ForceMigration);
            Assert.True(loop.IsCancellationRequested);

            await client.RequestStatusChangeAsync(new StateMessage { State = State.Idle });
            Assert.Equal(State.Idle, state.CurrentState);
        }
        finally
        {
            await worker.StopAsync(CancellationToken.None);
        }
    }
}
