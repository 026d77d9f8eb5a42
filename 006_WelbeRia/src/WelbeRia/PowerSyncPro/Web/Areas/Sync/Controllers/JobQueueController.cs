/*
 * Renders the sync area's job queue page with a new view model and loads no data here, unlike the
 * import-objects jobs page.
 */
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs;
using Microsoft.AspNetCore.Mvc;
using WelbeRia.PowerSyncPro.Controllers;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class JobQueueController : PowerSyncProControllerBase
    {
        public IActionResult Index()
        {
            var viewModel = new JobQueueViewModel();

            return View(viewModel);
        }
    }
}
