/*
 * Registers the agent services with dependency injection: the API, storage and encryptor each
 * share one instance per container, while registration, delay and certificate types get a new
 * instance on each resolve.
 */
using WelbeRia.PowerSyncPro.Agents;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace WelbeRia.PowerSyncPro.Agents
{
    public static class ServicesRegistration
    {
        public static void AddAgentServices(this IServiceCollection services)
        {
            services.AddSingleton<IAgentApi, AgentApi>();
            services.AddTransient<IAgentRegistration, AgentRegistration>();
            services.AddSingleton<IAgentStorage, AgentStorage>();
            services.AddSingleton<IAgentDataEncryptor, AgentDataEncryptor>();
            // RealTimeDelay holds no instance state, so a fresh instance per resolve behaves the
            // same as a shared one.
            services.AddTransient<IRealTimeDelay, AgentSupport.RealTimeDelay>();


            services.AddTransient<ICertificateStoreProvider, AgentSupport.CertificateStoreProvider>();
            services.AddTransient<IAgentCertificatesStorage, AgentSupport.AgentCertificateStore>();
        }
    }
}

namespace WelbeRia.PowerSyncPro.Agents
{
    public class SingletonAttribute : Attribute
    {
    }
}
