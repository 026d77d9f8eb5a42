/*
 * Renders the MigrationAgent certificates page with a view model that carries the permission the
 * view can check.
 */
using WelbeRia.PowerSyncPro.Authorization;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.Web.Models.Agents;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Controllers
{
    [Area("MigrationAgent")]
    public class CertificatesController : PowerSyncProControllerBase
    {
        public CertificatesController()
        {
        }

        public IActionResult Index()
        {
            var model = new CertificatesViewModel();
            // Names the certificate upload button page together with the R action.
            model.Permission = new PagePermission(PermissionArea.MigrationAgent, PermissionPage.Certificates_ButtonUpload, PermissionAction.R);
            return View(model);
        }
    }
}
