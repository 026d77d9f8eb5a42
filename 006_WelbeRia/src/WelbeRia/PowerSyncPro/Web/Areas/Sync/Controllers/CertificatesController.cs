/*
 * Renders the certificates page in the sync area. Index fills the view model with the page
 * permissions that the base controller's GetPagePermissions returns for Sync, Certificates and
 * View, and passes the model to the default view.
 */
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Authorization;
using WelbeRia.PowerSyncPro.Commons;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.Web.Models.Agents;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class CertificatesController : PowerSyncProControllerBase
    {
        public CertificatesController()
        {
        }

        public IActionResult Index()
        {
            var viewModel = new CertificatesViewModel
            {
                PagePermissions = GetPagePermissions(PermissionArea.Sync, PermissionPage.Certificates, PermissionAction.View)
            };

            return View(viewModel);
        }
    }
}
