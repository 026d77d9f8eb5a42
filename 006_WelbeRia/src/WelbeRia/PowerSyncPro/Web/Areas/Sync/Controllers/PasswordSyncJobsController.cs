/*
 * Serves the password sync jobs page in the sync area: Index gathers every sync profile from the
 * profiles service and the common settings from the registry settings service, places both in one
 * view model and renders the view. The two calls are independent; the profile query finishes
 * before the settings are read.
 */
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.SyncProfiles;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class PasswordSyncJobsController : PowerSyncProControllerBase
    {
        private readonly ISyncProfilesAppService _syncProfilesAppService;
        private readonly WelbeRia.PowerSyncPro.RegistrySettings.IRegistrySettings _registrySettings;

        public PasswordSyncJobsController(ISyncProfilesAppService syncProfilesAppService, WelbeRia.PowerSyncPro.RegistrySettings.IRegistrySettings registrySettings)
        {
            _syncProfilesAppService = syncProfilesAppService;
            _registrySettings = registrySettings;
        }

        /// <summary>
        /// ABP's UnitOfWork(false) makes this action's unit of work non-transactional.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            PasswordSyncJobsViewModel model = new PasswordSyncJobsViewModel
            {
            };

            // A MaxResultCount of int.MaxValue asks for all profiles in one page, so the view gets
            // the full list without paging.
            var syncProfilesTask = await _syncProfilesAppService.GetSyncProfiles(new GetSyncProfilesRequest { MaxResultCount = int.MaxValue });
            model.SyncProfiles.AddRange(syncProfilesTask.Items);

            // The settings go on the same model as the profiles, so one view has both.
            model.CommonSettingsDto = _registrySettings.GetCommonSetting();

           return View(model);
        }
    }
}
