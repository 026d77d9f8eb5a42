using Abp.AspNetCore.Mvc.ViewComponents;

namespace WelbeRia.PowerSyncPro.Web.Views;

public abstract class PowerSyncProViewComponent : AbpViewComponent
{
    protected PowerSyncProViewComponent()
    {
        LocalizationSourceName = PowerSyncProConsts.LocalizationSourceName;
    }
}
