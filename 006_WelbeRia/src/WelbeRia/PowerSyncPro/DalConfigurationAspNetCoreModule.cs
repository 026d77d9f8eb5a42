using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using WelbeRia.PowerSyncPro.EntityFrameworkCore;

namespace WelbeRia.PowerSyncPro;

/// <summary>Registers the data access layer.</summary>
public static class DalConfigurationAspNetCoreModule
{
    public static void Configure(IServiceCollection services)
    {
        services.AddDbContext<PowerSyncProDbContext>((serviceProvider, options) =>
            options.UseNpgsql(serviceProvider.GetRequiredService<IConfiguration>()
                .GetConnectionString(PowerSyncProConsts.ConnectionStringName)));
    }
}
