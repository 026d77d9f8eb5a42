using Abp.AspNetCore.Mvc.Views;

namespace WelbeRia.PowerSyncPro.Web.Views;

public abstract class PowerSyncProRazorPage<TModel> : AbpRazorPage<TModel>
{
    protected PowerSyncProRazorPage()
    {
        LocalizationSourceName = PowerSyncProConsts.LocalizationSourceName;
    }
}
