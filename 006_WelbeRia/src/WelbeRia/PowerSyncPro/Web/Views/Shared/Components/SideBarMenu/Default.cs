/*
 * Chooses which named navigation menu the sidebar shows and loads it for the current user. The
 * extension method sorts menu items for display by Order, then by DisplayName.
 */
using Abp.Application.Navigation;
using Abp.Runtime.Session;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelbeRia.PowerSyncPro.Web.Views.Shared.Components.SideBarMenu
{
    public class SideBarMenuViewComponent : PowerSyncProViewComponent
    {
        private readonly IUserNavigationManager _userNavigationManager;
        private readonly IAbpSession _abpSession;

        public SideBarMenuViewComponent(IUserNavigationManager userNavigationManager, IAbpSession abpSession)
        {
            _userNavigationManager = userNavigationManager;
            _abpSession = abpSession;
        }

        public async Task<IViewComponentResult> InvokeAsync()
        {
            var menuName = "SyncMenu";
            // The tenant check comes first, so a session without a tenant always gets
            // TenantSettingsMenu and ignores any AreaMenu in ViewData.
            if (!_abpSession.TenantId.HasValue)
            {
                menuName = "TenantSettingsMenu";
            }
            else if (ViewData.TryGetValue("AreaMenu", out var areaMenu))
            {
                // For a tenant session, a view can override the default SyncMenu by putting an
                // AreaMenu entry in ViewData.
                menuName = areaMenu.ToString();
            }
            
            var model = new SideBarMenuViewModel
            {
                MainMenu = await _userNavigationManager.GetMenuAsync(menuName, _abpSession.ToUserIdentifier())
            };

            return await Task.FromResult(View(model));
        }
    }

    public class SideBarMenuViewModel
    {
        public UserMenu MainMenu { get; set; }
    }

    public static class UserMenuItemExtensions
    {
        public static IOrderedEnumerable<UserMenuItem> OrderByCustom(this IEnumerable<UserMenuItem> menuItems)
        {
            // Items with equal Order are sorted alphabetically by DisplayName.
            return menuItems.OrderBy(m => m.Order).ThenBy(m => m.DisplayName);
        }
    }
}
