using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.EventLog;
using Serialization;

AgentJsonContracts.RemoteAgentSerilizationOptions.TypeInfoResolver = AgentJsonContext.Default;
AgentJsonContracts.RegisterAgentSerilizationOptions.TypeInfoResolver = AgentJsonContext.Default;

IHost host = Host.CreateDefaultBuilder(args)
    .ConfigureLogging(l => l.AddEventLog(c => c.SourceName = "PowerSyncPro Password Agent"))
    .ConfigureServices(s =>
    {
        AgentCoreServices.AddCoreServices(s);
        ServiceConfigurator.AddCommonServices(s);

        s.AddSingleton(sp => sp.GetService<AgentSettingsSource>().Configuration);

        ServiceConfigurator.AddAgentServices(s);

        s.AddHostedService<PasswordSyncWorker>();
    })
    .UseWindowsService()
    .Build();

host.Run();
