/*
 * Builds the support page from the licence support details returned by the licensing service,
 * handing both the details and their validity flag to the view model.
 */
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.Licensing;
using WelbeRia.PowerSyncPro.Web.Models.Support;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Controllers
{
    public class SupportController : PowerSyncProControllerBase
    {
        private readonly ILicensingAppService _licensingAppService;

        public SupportController(ILicensingAppService licensingAppService)
        {
            _licensingAppService = licensingAppService;
        }

        /// <summary>
        /// Returning true lets this page be shown even when no tenant is set.
        /// </summary>
        protected override bool CanShowWithNoTenant => true;
        
        public async Task<ActionResult> Index()
        {
            var licence = await _licensingAppService.GetLicenceSupportDetailsAsync();
            var viewModel = new SupportViewModel();
            viewModel.SetLicence(licence);
            viewModel.SetHasValidLicence(licence.IsLicenseValid);

            return View(viewModel);
        }
    }
}
