using Abp.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using WelbeRia.PowerSyncPro.Authorization;

namespace WelbeRia.PowerSyncPro.Controllers;

public abstract class PowerSyncProControllerBase : AbpController
{
    protected PowerSyncProControllerBase()
    {
        LocalizationSourceName = PowerSyncProConsts.LocalizationSourceName;
    }

    /// <summary>Pages that a user without a tenant (the host) may open; the others send him to /Redirect.</summary>
    protected virtual bool CanShowWithNoTenant => false;

    protected virtual bool HideAlert => false;

    protected PagePermission GetPagePermissions(PermissionArea area, PermissionPage page, PermissionAction action)
    {
        return new PagePermission(area, page, action);
    }

    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        if (!CanShowWithNoTenant && AbpSession.UserId.HasValue && !AbpSession.TenantId.HasValue)
        {
            context.Result = Redirect(Url.Content("~/Redirect"));
            return;
        }

        await next();
    }
}
