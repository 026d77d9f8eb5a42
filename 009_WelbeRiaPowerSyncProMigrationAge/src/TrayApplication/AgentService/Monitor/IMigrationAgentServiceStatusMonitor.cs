/*
 * Opens a server-streaming gRPC call to the agent service over the local named pipe and raises
 * StatusUpdated for each state it receives. Any failure raises ErrorOccurred and clears
 * Monitoring, which lets the owner open the stream again. Monitoring tells the owner whether a
 * stream is currently believed open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GrpcDotNetNamedPipes;
using static WelbeRia.PowerSyncPro.MigrationAgent.AgentService.MigrationAgentPipesService;
using Grpc.Core;
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.Configuration;

namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.AgentService.Monitor
{
    public interface IMigrationAgentServiceStatusMonitor
    {
        bool Monitoring { get; }
        event EventHandler<MigrationAgentStatusArgs>? StatusUpdated;
        event EventHandler<System.Exception>? ErrorOccurred;
        event EventHandler? MonitoringStopped;
        void StartMonitoring(CancellationTokenSource tokenSource);
    }

    public class MigrationAgentServiceStatusMonitor : IMigrationAgentServiceStatusMonitor
    {
        private readonly TrayApplicationConfig _config;

        public event EventHandler<MigrationAgentStatusArgs>? StatusUpdated;
        public event EventHandler<System.Exception>? ErrorOccurred;
        public event EventHandler? MonitoringStopped;
        public bool Monitoring { get; private set; }

        public MigrationAgentServiceStatusMonitor(TrayApplicationConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Declared async void, so the caller returns at the first await and cannot observe
        /// completion. Failures inside the task are caught and raised as events.
        /// </summary>
        public async void StartMonitoring(CancellationTokenSource tokenSource)
        {
            var severCancellationToken = tokenSource.Token;

            await Task.Run(async () =>
            {
                try
                {
                    // Set before connecting; only the catch clause below clears it.
                    Monitoring = true;

                    var migrationAgentChannel = new NamedPipeChannel(Constants.PipeHost, Constants.PipeName);

                    var callerSid = new Metadata();
                    // The current Windows user name is sent as the caller-identity header on the
                    // call.
                    callerSid.Add("caller-identity", Environment.UserName);

                    var migrationAgent = new MigrationAgentPipesServiceClient(migrationAgentChannel);
                    var migrationAgentCall = migrationAgent.StreamStatus(new MigrationAgent.AgentService.MigrationAgentStatusRequest(), new CallOptions(callerSid));

                    // The loop ends when the token is cancelled or when the service closes the
                    // stream. A cancellation or pipe failure during MoveNext throws, which reaches
                    // the catch and ErrorOccurred.
                    while (!tokenSource.IsCancellationRequested && await migrationAgentCall.ResponseStream.MoveNext(severCancellationToken))
                    {
                        StatusUpdated?.Invoke(this, new MigrationAgentStatusArgs { Status = migrationAgentCall.ResponseStream.Current.CurrentState});
                    }

                }
                catch (Exception ex)
                {
                    ErrorOccurred?.Invoke(this, ex);
                    Monitoring = false;
                }
            }, severCancellationToken);
        }
    }

    /// <summary>
    /// Carries one agent state from the stream to subscribers.
    /// </summary>
    public class MigrationAgentStatusArgs : EventArgs
    {
        public MigrationAgent.AgentService.State Status { get; set; }
    }
}
