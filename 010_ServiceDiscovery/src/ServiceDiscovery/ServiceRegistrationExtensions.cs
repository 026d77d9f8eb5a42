/*
 * Registers the job services' interface-to-implementation mappings in the dependency-injection
 * container.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ServiceDiscovery
{

    public static class ServiceRegistrationExtensions
    {

        public static void AddJobServices(this IServiceCollection services)
        {

            // Singletons share one instance for the container's lifetime, while transient entries
            // create a new instance on each resolution.
            services.AddSingleton<IApiClient, AgentApiClient>();
            services.AddTransient<IAgentHost, AgentRegistrar>();
            services.AddSingleton<IFileStore, FileStore>();
            services.AddSingleton<ICryptoProvider, RsaCertificateCipher>();
            services.AddTransient<IDelayer, TriggerBuilder>();
            services.AddTransient<ICertStoreProvider, JobListener>();
            services.AddTransient<ICertificateProvider, AgentCertificateStore>();
        }

    }

}
