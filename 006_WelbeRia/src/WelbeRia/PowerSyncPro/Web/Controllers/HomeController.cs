/*
 * Sends a signed-in user from the site root to a landing area. The area is chosen from their sync
 * and migration view permissions and from a cookie naming the area they last used.
 */
using Abp.AspNetCore.Mvc.Authorization;
using WelbeRia.PowerSyncPro.Authorization;
using WelbeRia.PowerSyncPro.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Controllers
{
    [AbpMvcAuthorize]
    public class HomeController : PowerSyncProControllerBase
    {
        public HomeController()
        {
        }

        #region MPA
        public ActionResult Index()
        {
            var canViewSync = IsGranted(PermissionNames.GetPermissionName(PermissionArea.Sync, PermissionPage.ProfileManagement, PermissionAction.View));
            var canViewMigration = IsGranted(PermissionNames.GetPermissionName(PermissionArea.Migration, PermissionPage.ClientMigrationManagement, PermissionAction.View));

            // Without sync permission the default is migrationAgent, even when migration view is
            // not granted either.
            string defaultMenu = canViewSync ? "sync" : "migrationAgent";

            if (Request.Cookies.ContainsKey("LastAreaMenu"))
            {
                var lastMenu = Request.Cookies["LastAreaMenu"];

                // The cookie only wins when the user holds that area's permission. Sync is checked
                // first, so a value such as "SyncMigration" picks sync for a user with both
                // rights, while "MigrationAgent" picks migrationAgent.
                if (lastMenu!.Contains("Sync", StringComparison.OrdinalIgnoreCase) && canViewSync)
                    defaultMenu = "sync";
                else if (lastMenu!.Contains("Migration", StringComparison.OrdinalIgnoreCase) && canViewMigration)
                    defaultMenu = "migrationAgent";
            }

            // Url.Content resolves ~ against the app's base path, so the redirect still works when
            // the app runs under a sub-path.
            return Redirect(Url.Content($"~/{defaultMenu}"));
        }
        #endregion
    }
}
