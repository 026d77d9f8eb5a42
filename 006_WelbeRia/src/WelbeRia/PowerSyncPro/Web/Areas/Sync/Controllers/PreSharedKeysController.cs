/*
 * Renders the pre-shared keys page with a view model that carries only the permission needed to
 * view it.
 */
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.Web.Models.Agents;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class PreSharedKeysController : PowerSyncProControllerBase
    {
        public IActionResult Index()
        {
            var model = new PreSharedKeysViewModel();
            // The permission is agent management, client auth keys page, view action.
            model.Permissions = new Authorization.PagePermission(Authorization.PermissionArea.AgentManagement, Authorization.PermissionPage.ClientAuthKeys, Authorization.PermissionAction.View);
            return View(model);
        }
    }
}
