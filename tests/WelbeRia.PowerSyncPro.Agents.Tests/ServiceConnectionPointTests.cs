using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint;
using WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Registration;

namespace WelbeRia.PowerSyncPro.Agents.Tests;

public class ServiceConnectionPointTests : AgentTestBase
{
    /// <summary>
    /// Without a directory to search, discovery fails and the agent's DefaultUri is the one
    /// connection, whether the worker runs once or on its Quartz schedule.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("0 0 * * * ?")]
    public async Task Discovery_falls_back_to_the_default_address(string? cronExpression)
    {
        using var host = new HostBuilder()
            .ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ServiceConnectionPointDiscovery:CronExpression"] = cronExpression,
                ["ServiceConnectionPointDiscovery:StartupDelayInSeconds"] = "0",
            }))
            .ConfigureServices((context, services) =>
            {
                AddAgentHost(services);
                services.AddServiceConnectionPointSupport(context);
            })
            .Build();
        host.Services.GetRequiredService<IAgent>().Settings.SetValue("DefaultUri", "http://127.0.0.1:5080/");
        var connections = host.Services.GetRequiredService<IServiceConnectionContext>();
        var refreshed = new TaskCompletionSource();
        connections.Connections_Refreshed += (_, _) => refreshed.TrySetResult();

        await host.StartAsync();
        await refreshed.Task.WaitAsync(TimeSpan.FromSeconds(30));
        await host.StopAsync();

        Assert.Equal(new Uri("http://127.0.0.1:5080/"), Assert.Single(connections.ServiceConnections!).Uri);
    }
}
