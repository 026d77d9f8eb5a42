using System.Collections.Concurrent;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace WelbeRia.PowerSyncPro.Web;

public static class HostingEnvironmentExtensions
{
    private static readonly ConcurrentDictionary<string, IConfigurationRoot> ConfigurationCache = new();

    /// <summary>appsettings.json, then appsettings.{environment}.json, then environment variables; built once per content root.</summary>
    public static IConfigurationRoot GetAppConfiguration(this IWebHostEnvironment env)
    {
        return ConfigurationCache.GetOrAdd(env.ContentRootPath + "#" + env.EnvironmentName, _ =>
            new ConfigurationBuilder()
                .SetBasePath(env.ContentRootPath)
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                .AddJsonFile($"appsettings.{env.EnvironmentName}.json", optional: true)
                .AddEnvironmentVariables()
                .Build());
    }
}
