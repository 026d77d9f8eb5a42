/*
 * Holds the IServiceCollection given at construction and exposes it through
 * IServiceCollectionProvider, so code resolving the provider reaches that same collection.
 */
using Microsoft.Extensions.DependencyInjection;

namespace WelbeRia.PowerSyncPro.Web.Startup;

public sealed class ServiceCollectionProvider : IServiceCollectionProvider
{
    private readonly IServiceCollection _serviceCollection;

    public ServiceCollectionProvider(IServiceCollection serviceCollection)
    {
        _serviceCollection = serviceCollection;
    }

    public IServiceCollection ServiceCollection => _serviceCollection;
}
