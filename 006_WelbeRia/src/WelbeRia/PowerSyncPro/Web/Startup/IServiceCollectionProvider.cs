using Microsoft.Extensions.DependencyInjection;

namespace WelbeRia.PowerSyncPro.Web.Startup;

public interface IServiceCollectionProvider
{
    IServiceCollection ServiceCollection { get; }
}
