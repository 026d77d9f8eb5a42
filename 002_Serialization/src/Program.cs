/*
 * Sets up JSON type resolution for agent serialization. It then builds a generic host that runs as
 * a Windows service, logs to the event log on Windows and registers the agent services along with
 * the password sync worker.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.EventLog;
using Serialization;
using System.Text.Json.Serialization.Metadata;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Serialization;

// Combine tries the resolvers in order, so AgentJsonContext metadata is used first and
// DefaultJsonTypeInfoResolver covers any type it lacks.
DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions.TypeInfoResolver = JsonTypeInfoResolver.Combine(AgentJsonContext.Default, new DefaultJsonTypeInfoResolver());
DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions.TypeInfoResolver = JsonTypeInfoResolver.Combine(AgentJsonContext.Default, new DefaultJsonTypeInfoResolver());

IHost host = Host.CreateDefaultBuilder(args)
    .ConfigureLogging(l => { if (OperatingSystem.IsWindows()) l.AddEventLog(c => c.SourceName = "PowerSyncPro Password Agent"); })
    .ConfigureServices(s =>
    {
        AgentCoreServices.AddCoreServices(s);
        ServiceConfigurator.AddCommonServices(s);

        // Settings are taken from whichever IAgent the container supplies when they are first
        // requested.
        s.AddSingleton(sp => sp.GetService<IAgent>().Settings);

        ServicesRegistration.AddAgentServices(s);

        s.AddHostedService<PasswordSyncWorker>();
    })
    .UseWindowsService()
    .Build();

// Run blocks until the host shuts down.
host.Run();
