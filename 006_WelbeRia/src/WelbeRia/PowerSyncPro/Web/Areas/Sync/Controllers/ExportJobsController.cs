/*
 * Renders the sync area's export jobs page, filling one view model with every sync profile and the
 * recycle-bin folder stored in registry settings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.RegistrySettings;
using WelbeRia.PowerSyncPro.SyncProfiles;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class ExportJobsController : PowerSyncProControllerBase
    {
        private readonly ISyncProfilesAppService _syncProfilesAppService;
        private readonly IRegistrySettings _registrySettings;

        public ExportJobsController(ISyncProfilesAppService syncProfilesAppService, IRegistrySettings registrySettings)
        {
            _syncProfilesAppService = syncProfilesAppService;
            _registrySettings = registrySettings;
        }

        [UnitOfWork(isTransactional:false)]
        public async Task<IActionResult> Index()
        {
            var viewModel = new ExportJobsViewModel();

            // An Int32.MaxValue page size requests all profiles at once, so paging does not cut
            // the list short.
            var profiles = await _syncProfilesAppService
                .GetAll(new GetSyncProfilesRequest { MaxResultCount = Int32.MaxValue });
            viewModel.Profiles.AddRange(profiles.Items);
            // The folder is read on each request, not kept in the controller, so the page shows
            // the setting as it is when the page loads.
            viewModel.BackupRecycleBinFolder =  _registrySettings.GetString(RegistrySetting.EXPORT_RECYCLE_BIN_FOLDER);

            return View(viewModel);
        }
    }
}
