/*
 * Builds and runs a host that can run as a Windows service and writes to the Windows event log on
 * Windows. It registers configuration and gRPC support, then serves a web host whose Startup gets
 * the configuration provider captured during service registration.
 */
using WelbeRia.PowerSyncPro.AgentProxy.Composition;
using WelbeRia.PowerSyncPro.AgentProxy.Configuration;

namespace WelbeRia.PowerSyncPro.AgentProxy;

public class Program
{
	/// <summary>
	/// Starts as null and is filled by the ConfigureServices callback, so the Startup factory
	/// depends on that callback having already run.
	/// </summary>
	public static void Main(string[] args) { IConfigurationProvider configurationProvider = null!;
		Host.CreateDefaultBuilder(args)
			.ConfigureLogging( logging => { if (OperatingSystem.IsWindows()) logging.AddEventLog(settings => { settings.SourceName = "PowerSyncPro Mschine Agent Proxy Service"; }); }) // elsewhere the default console logger writes the log
			.ConfigureServices((context, services) => {
				configurationProvider = services.AddConfiguration(context);
				services.AddSingleton<IConfigurationProvider>(configurationProvider);
				services.AddGrpcSupport(context.Configuration);
			})
			.UseWindowsService()
			.ConfigureWebHostDefaults(webBuilder => { webBuilder.UseStartup(x => new Startup(configurationProvider)); })
			.Build()
			.Run();
	}
}
