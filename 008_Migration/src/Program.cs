using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using WelbeRia.PowerSyncPro.Agents;

namespace Migration;

internal static class Program
{
    public static void Main(string[] args)
    {
        var host = CreateHostBuilder(args).Build();
        host.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.Register(() => ApplicationLifecycle.IsStopping = true);
        host.Run();
    }

    public static IHostBuilder CreateHostBuilder(string[] args) => Host.CreateDefaultBuilder(args)
        .ConfigureServices((context, services) =>
        {
            services.AddAgentServices();
            services.AddHttpClient("PowerSyncClient");
            services.AddAgentHttpClient();
            services.AddScannedServices();
            services.AddSingleton<WelbeRia.PowerSyncPro.Agents.IAgentSettings>(sp => sp.GetRequiredService<IAgent>().Settings);
            // The scanned AgentServiceLifetime serves the Windows service's session events; elsewhere the console lifetime.
            if (!(OperatingSystem.IsWindows() && Microsoft.Extensions.Hosting.WindowsServices.WindowsServiceHelpers.IsWindowsService()))
            {
                services.AddSingleton<IHostLifetime, Microsoft.Extensions.Hosting.Internal.ConsoleLifetime>();
            }
        })
        .UseWindowsService(o => o.ServiceName = "PowerSyncPro Migration Agent");
}
