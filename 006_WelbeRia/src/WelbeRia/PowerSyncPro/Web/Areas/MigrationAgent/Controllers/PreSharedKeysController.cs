/*
 * Serves the pre-shared keys page of the MigrationAgent area; it needs no services and gives its
 * view a model carrying the Edit permission set for the Migration area's PreSharedKeys page.
 */
using WelbeRia.PowerSyncPro.Authorization;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.Web.Models.Agents;
using WelbeRia.PowerSyncPro.Web.Models.Common;
using Microsoft.AspNetCore.Mvc;
namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Controllers
{
    [Area("MigrationAgent")]
    public class PreSharedKeysController : PowerSyncProControllerBase
    {
        
        public PreSharedKeysController() 
        {
        }

        public IActionResult Index()
        {
            var model = new PreSharedKeysViewModel();
            model.Permissions = new PermissionSet(PermissionArea.Migration, PermissionPage.PreSharedKeys, PermissionAction.Edit);

            return View(model);
        }
    }
}
