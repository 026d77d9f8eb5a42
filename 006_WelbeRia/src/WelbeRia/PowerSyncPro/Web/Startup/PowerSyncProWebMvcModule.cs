/*
 * The ABP module for the MVC web layer. It depends on the web core module and ABP's Hangfire
 * ASP.NET Core module, so those are set up before it. PreInitialize adds the navigation provider
 * and switches background jobs to Hangfire. Initialize registers the web and application
 * assemblies' components by convention.
 */
using Abp.Dependency;
using Abp.Hangfire.Configuration;
using Abp.Modules;
using Abp.Reflection.Extensions;
using WelbeRia.PowerSyncPro.Configuration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace WelbeRia.PowerSyncPro.Web.Startup
{
    [DependsOn(
         typeof(PowerSyncProWebCoreModule),
         typeof(Abp.Hangfire.AbpHangfireAspNetCoreModule))]

    public class PowerSyncProWebMvcModule : AbpModule
    {
        private readonly IWebHostEnvironment _env;
        private readonly IConfigurationRoot _appConfiguration;

        /// <summary>
        /// ABP creates the module and passes in the hosting environment, and the app configuration
        /// is loaded from that environment here.
        /// </summary>
        public PowerSyncProWebMvcModule(IWebHostEnvironment env)
        {
            _env = env;
            _appConfiguration = env.GetAppConfiguration();
        }

        public override void PreInitialize()
        {
            Configuration.Navigation.Providers.Add<PowerSyncProNavigationProvider>();

            Configuration.BackgroundJobs.UseHangfire();
        }

        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(typeof(PowerSyncProWebMvcModule).GetAssembly());
            IocManager.RegisterAssemblyByConvention(typeof(PowerSyncAppModule).GetAssembly());
            IocManager.RegisterAssemblyByConvention(typeof(PowerSyncProWebMvcModule).GetAssembly());
        }
    }
}
