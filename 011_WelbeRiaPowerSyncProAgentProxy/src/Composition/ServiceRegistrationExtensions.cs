/*
 * Registers the proxy's configuration and gRPC services with the dependency container.
 * AddConfiguration wraps the host configuration in a ConfigurationProvider and returns it, so the
 * caller can use it before the container is built. AddGrpcSupport copies option values read from
 * configuration onto the gRPC server options.
 */
using System;
using WelbeRia.PowerSyncPro.AgentProxy.Configuration;
using WelbeRia.PowerSyncPro.AgentProxy.Rpc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using IConfigurationProvider = WelbeRia.PowerSyncPro.AgentProxy.Configuration.IConfigurationProvider;
using ConfigurationProvider = WelbeRia.PowerSyncPro.AgentProxy.Configuration.ConfigurationProvider;


namespace WelbeRia.PowerSyncPro.AgentProxy.Composition
{
    public static class ServiceRegistrationExtensions
    {
        public static IConfigurationProvider AddConfiguration(
            this IServiceCollection services, HostBuilderContext hostContext)
        {
            var config = new ConfigurationBuilder()
             .SetBasePath(Environment.CurrentDirectory)
             .AddJsonFile("Config/appsettings.json");

            // The factory runs only when IConfigurationRoot is first resolved, and the singleton
            // then keeps that one built root.
            services.AddSingleton<IConfigurationRoot>(sp => config.Build());

            var configProvider = new ConfigurationProvider(hostContext.Configuration);

            // Registered under its concrete type, and the same instance is returned to the caller.
            services.AddSingleton<ConfigurationProvider>(configProvider);

            return configProvider;
        }

        public static void AddGrpcSupport(
            this IServiceCollection services, IConfiguration configuration)
        {

            var grpcOptions = services.AddGrpcConfigOptions(configuration);
            services.AddGrpc(options =>
            {
                options.EnableDetailedErrors = grpcOptions.EnableDetailedErrors;
                options.MaxReceiveMessageSize = grpcOptions.MaxReceiveMessageSize;
            });
            // Transient, so each resolution creates a new RpcChannelFactory.
            services.AddTransient<IRpcChannelFactory, RpcChannelFactory>();
        }

    }
}
