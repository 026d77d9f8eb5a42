/*
 * Renders the sync area's SID history sync jobs page. Index fetches the sync profiles in one
 * request and reads a registry setting that decides whether the page offers a delete button. It
 * then returns both in a view model through the default view.
 */
using System.Threading.Tasks;
using Abp.Application.Features;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Authorization;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.RegistrySettings;
using WelbeRia.PowerSyncPro.SyncProfiles;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class SidHistorySyncJobsController : PowerSyncProControllerBase
    {
        private readonly ISyncProfilesAppService _syncProfilesAppService;
        private readonly IRegistrySettings _registrySettings;


        public SidHistorySyncJobsController(
            ISyncProfilesAppService syncProfilesAppService,
            IRegistrySettings registrySettings)
        {
            _syncProfilesAppService = syncProfilesAppService;
            _registrySettings = registrySettings;
        }

        /// <summary>
        /// Turns off ABP's automatic unit of work for this read-only page.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            var model = new SidHistorySyncJobsViewModel();
            var syncProfiles = await _syncProfilesAppService.GetSyncProfiles(new GetSyncProfilesRequest
            {
                MaxResultCount = int.MaxValue
            });
            model.SyncProfiles = syncProfiles.Items;
            // The delete button is hidden only when the setting reads exactly true; any other
            // value shows it.
            model.ShowDeleteButton = _registrySettings.Get(AppFeatures.DisableDeleteSyncProfile).Bool != true;

            return View(model);
        }
    }
}
