/*
 * Serves the sync area's jobs page: Index loads the sync profiles through the injected profiles
 * app service into a SyncJobsViewModel and renders the default view with it.
 */
using Abp.Application.Services.Dto;
using Abp.AspNetCore.Mvc.Authorization;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.Sync;
using WelbeRia.PowerSyncPro.SyncProfiles;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using WelbeRia.PowerSyncPro.SyncSummaries;
using WelbeRia.PowerSyncPro.SyncSummaries.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using Abp.Domain.Uow;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class SyncJobsController : PowerSyncProControllerBase
    {
        private readonly ISyncProfilesAppService _syncProfilesAppService;

        public SyncJobsController(ISyncProfilesAppService syncProfilesAppService)
        {
            _syncProfilesAppService = syncProfilesAppService;
        }
        /// <summary>
        /// Index runs inside a unit of work that opens no database transaction for it.
        /// </summary>
        [UnitOfWork(isTransactional: false)]
        public async Task<IActionResult> Index()
        {
            var viewModel = new SyncJobsViewModel();

            // Setting MaxResultCount to int.MaxValue requests every profile in a single page
            // rather than a limited page.
            var syncProfilesResult = await _syncProfilesAppService.GetAll(new GetSyncProfilesRequest() { MaxResultCount = int.MaxValue });

            viewModel.SyncProfiles.AddRange(syncProfilesResult.Items);

            return View(viewModel);

        }
    }
}
