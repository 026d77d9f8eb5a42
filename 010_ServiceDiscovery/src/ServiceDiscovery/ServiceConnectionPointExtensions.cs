/*
 * Wires service connection point discovery into dependency injection. Two configuration sections
 * are bound into singleton settings objects. The discovery service, list provider, path filter,
 * displayable settings, job and job factory are then registered. Last, a hosted worker is added
 * that drives discovery once the host starts.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Quartz.Spi;

namespace ServiceDiscovery
{
    public static class ServiceConnectionPointExtensions
    {
        private static string? _filter;

        public static void AddServiceConnectionPoint(this IServiceCollection services, HostBuilderContext context)
        {
            services.AddAppSettings<JobSchedule>(context.Configuration, "ServiceConnectionPointDiscovery");
            services.AddAppSettings<ConnectionSettings>(context.Configuration, "ServiceConnectionPoint");

            services.AddTransient<IListProvider, DirectoryEntryFactory>();
            services.AddSingleton<IServiceConnectionDiscovery, ServiceConnectionDiscovery>();
            services.AddTransient<IPathFilter, AbsoluteUriValidator>();

            services.AddSingleton<IDisplayable, UrlSettingsProvider>();
            services.AddSingleton<ServiceConnectionPointDiscoveryJob>();
            services.AddSingleton<IJobFactory, DependencyJobFactory>();
            
            
            services.AddHostedService<ServiceConnectionPointWorker>();
        }
        
        private static void AddAppSettings<T> (this IServiceCollection services, IConfiguration configuration, string key) where T : class, new()
        {
            var serviceOptions   = new T();
            var sectionConfig    = configuration.GetSection(key);
            // When the section is missing, the default-constructed T is still registered, so
            // consumers always resolve an instance with default values.
            if (sectionConfig.Exists()) sectionConfig.Bind(serviceOptions);

            services.AddSingleton(serviceOptions);
        }
    }
}
