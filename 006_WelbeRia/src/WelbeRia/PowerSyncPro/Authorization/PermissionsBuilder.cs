using Abp.Authorization;
using Abp.AspNetCore.Mvc.Authorization;

namespace WelbeRia.PowerSyncPro.Authorization;

/// <summary>Permission names are "Area.Page.Action" or "Area.SpecialAction".</summary>
public static class PermissionsBuilder
{
    public static string Build(PermissionArea area, PermissionPage page, PermissionAction action)
    {
        return $"{area}.{page}.{action}";
    }

    public static string Build(PermissionArea area, PermissionSpecialAction specialAction)
    {
        return $"{area}.{specialAction}";
    }
}

public static class PermissionNames
{
    public static string GetPermissionName(PermissionArea area, PermissionPage page, PermissionAction action)
    {
        return PermissionsBuilder.Build(area, page, action);
    }
}

/// <summary>The permission a page asks for, handed to its view.</summary>
public class PagePermission
{
    public PagePermission(PermissionArea area, PermissionPage page, PermissionAction action)
    {
        Area = area;
        Page = page;
        Action = action;
    }

    public PermissionArea Area { get; }

    public PermissionPage Page { get; }

    public PermissionAction Action { get; }

    public string Name => PermissionsBuilder.Build(Area, Page, Action);
}

public class PermissionSet : PagePermission
{
    public PermissionSet(PermissionArea area, PermissionPage page, PermissionAction action)
        : base(area, page, action)
    {
    }
}

/// <summary>A menu group carries no permission of its own: it shows when one of its items does.</summary>
public static class PermissionDependencyHolder
{
    public static readonly IPermissionDependency CachedPermissionDependency = new GroupPermissionDependency();

    private sealed class GroupPermissionDependency : IPermissionDependency
    {
        public Task<bool> IsSatisfiedAsync(IPermissionDependencyContext context) => Task.FromResult(true);

        public bool IsSatisfied(IPermissionDependencyContext context) => true;
    }
}

public class PspAuthorizeAttribute : AbpMvcAuthorizeAttribute
{
    public PspAuthorizeAttribute(PermissionArea area, PermissionSpecialAction specialAction)
        : base(PermissionsBuilder.Build(area, specialAction))
    {
    }
}
