using Abp.Modules;
using Microsoft.Extensions.DependencyInjection;
using WelbeRia.PowerSyncPro.EntityFrameworkCore;

namespace WelbeRia.PowerSyncPro;

/// <summary>The application layer: app services and the database behind them.</summary>
public class PowerSyncAppModule : AbpModule
{
    public override void PostInitialize()
    {
        using var scope = IocManager.Resolve<IServiceScopeFactory>().CreateScope();
        scope.ServiceProvider.GetRequiredService<PowerSyncProDbContext>().Database.EnsureCreated();
    }
}
