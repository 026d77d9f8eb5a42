/*
 * Registers ProxyService as a singleton, and the second overload first configures
 * SharedProxyOptions through the options pattern. Both overloads reject null arguments before
 * registering anything.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace WelbeRia.PowerSyncPro.AgentProxy.HttpProxy
{
    public static class ProxyServiceCollectionExtensions
    {
        public static IServiceCollection AddProxy(this IServiceCollection services)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            return services.AddSingleton<ProxyService>();
        }

        public static IServiceCollection AddProxy(
            this IServiceCollection services,
            Action<SharedProxyOptions> configureOptions
        )
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            if (configureOptions == null)
            {
                throw new ArgumentNullException(nameof(configureOptions));
            }

            // Each call adds another configure action, and all registered actions run in order
            // when the options are first created.
            services.Configure(configureOptions);
            return services.AddSingleton<ProxyService>();
        }
    }
}
