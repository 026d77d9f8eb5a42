using Abp.AspNetCore;
using Abp.AspNetCore.Configuration;
using Abp.AspNetCore.SignalR;
using Abp.Localization;
using Abp.Localization.Dictionaries;
using Abp.Localization.Dictionaries.Json;
using Abp.Modules;
using Abp.Reflection.Extensions;

namespace WelbeRia.PowerSyncPro.Web;

[DependsOn(
    typeof(PowerSyncAppModule),
    typeof(AbpAspNetCoreModule),
    typeof(AbpAspNetCoreSignalRModule))]
public class PowerSyncProWebCoreModule : AbpModule
{
    public override void PreInitialize()
    {
        Configuration.Localization.Languages.Add(new LanguageInfo("en", "English", isDefault: true));
        Configuration.Localization.Sources.Add(
            new DictionaryBasedLocalizationSource(
                PowerSyncProConsts.LocalizationSourceName,
                new JsonEmbeddedFileLocalizationDictionaryProvider(
                    typeof(PowerSyncProWebCoreModule).GetAssembly(),
                    "WelbeRia.PowerSyncPro.Web.Localization.SourceFiles")));

        // The page scripts call the app services through /api/services/app/{service}/{method}.
        Configuration.Modules.AbpAspNetCore()
            .CreateControllersForAppServices(typeof(PowerSyncAppModule).GetAssembly());
    }
}
