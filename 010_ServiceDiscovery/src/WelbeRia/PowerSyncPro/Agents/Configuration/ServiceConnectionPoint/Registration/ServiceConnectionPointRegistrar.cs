/*
 * Adds service connection point support to the host. Two settings objects are bound from
 * configuration. The proxy client and validator are registered as transient, the contexts as
 * singletons, and the discovery job, its job factory and the background worker are registered so
 * the worker can schedule discovery.
 */
using WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Configuration;
using WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Discovery;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz.Spi;
using IConfiguration = Microsoft.Extensions.Configuration.IConfiguration;

namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Registration;

public static class ServiceConnectionPointRegistrar
{
    private const string SectionName = "ServiceConnectionPoint";
    public static void AddServiceConnectionPointSupport(this IServiceCollection services, HostBuilderContext hostContext)
    {
        // The section keys here are the strings passed in, not SectionName.
        AddAndBind<ServiceConnectionPointDiscovery>(services, hostContext.Configuration, "ServiceConnectionPointDiscovery");
        AddAndBind<ServiceConnectionPointSettings>(services, hostContext.Configuration, "ServiceConnectionPointSettings");
        
        services.AddTransient<IProxyDiscoveryClient, ProxyDiscoveryClient>();
        services.AddSingleton<IServiceConnectionContext, ServiceConnectionContext>();
        services.AddTransient<IServiceConnectionValidator, ServiceConnectionValidator>();
        services.AddSingleton<IAgentConfigurationContext, AgentConfigurationContext>();
 
        services.AddSingleton<ServiceConnectionPointDiscoveryJob>();
        services.AddSingleton<IJobFactory, DiscoveryJobFactory>();
        services.AddHostedService<ServiceConnectionPointWorker>();
        
    }

    /// <summary>
    /// Creates T with its defaults and overwrites them only when the section exists, so a missing
    /// section still registers a usable default instance. That one instance is registered as a
    /// singleton, so every consumer shares it and later configuration changes are not reflected.
    /// </summary>
    private static void AddAndBind<T>(this IServiceCollection services, IConfiguration config, string sectionKey) where T : class, new()
    {
        var settings = new T();

        var section = config.GetSection(sectionKey);
        if (section.Exists()) section.Bind(settings);

        services.AddSingleton(settings);
    }
}
