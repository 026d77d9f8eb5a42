/*
 * Sends one-shot activity requests to the agent service. Each public action first checks through
 * ServiceController that the configured service is running and does nothing otherwise. SendCommand
 * then makes a unary RequestActivity call over the local named pipe.
 */
using System;
using WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.Configuration;
using System.ServiceProcess;
using static WelbeRia.PowerSyncPro.MigrationAgent.AgentService.MigrationAgentPipesService;
using GrpcDotNetNamedPipes;
using Grpc.Core;

namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.AgentService.ServiceControl
{
    public class MigrationAgentServiceController : ServiceController, IMigrationAgentServiceController
    {

        public MigrationAgentServiceController(TrayApplicationConfig config) : base(config.ServiceName)
        {

        }

        public void CheckRunbooks()
        {
           
            if(this.Status == ServiceControllerStatus.Running)
            {
                this.SendCommand(MigrationAgent.AgentService.ActivityType.Fetchrunbooks);
            }
        }

        public void Register()
        {
            if (this.Status == ServiceControllerStatus.Running)
            {
                this.SendCommand(MigrationAgent.AgentService.ActivityType.Register);
            }
        }

        public void StartMigration()
        {

            if (this.Status == ServiceControllerStatus.Running)
            {
                this.SendCommand(MigrationAgent.AgentService.ActivityType.Migratenow);
            }
        }

        /// <summary>
        /// Opens a new pipe channel for each call and tags it with the current user name as
        /// caller-identity. The generated synchronous client call blocks until the service replies
        /// or fails, and failures propagate to the caller.
        /// </summary>
        private void SendCommand(MigrationAgent.AgentService.ActivityType activityType)
        {
            var migrationAgentChannel = new NamedPipeChannel(Constants.PipeHost, Constants.PipeName);

            var callerSid = new Metadata();
            callerSid.Add("caller-identity", Environment.UserName);

            var migrationAgent = new MigrationAgentPipesServiceClient(migrationAgentChannel);
            var migrationAgentResult = migrationAgent.RequestActivity(new MigrationAgent.AgentService.MigrationAgentActivityRequest
            {
                Activity = activityType
            }, new CallOptions(callerSid));
        }

    }
}
