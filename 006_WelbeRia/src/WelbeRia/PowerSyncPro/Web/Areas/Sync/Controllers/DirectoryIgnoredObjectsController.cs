/*
 * Serves the sync area's pages for ignored directory objects. Index renders the full page with
 * every configured directory, and EditModal renders the "_EditModal" partial for one ignored
 * object. Both actions read through the two injected app services and fill a new view model on
 * each request, so no state is shared between calls.
 */
using System;
using Abp.Domain.Repositories;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.DirectoriesConfig;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class DirectoryIgnoredObjectsController : PowerSyncProControllerBase
    {
        private readonly IDirectoryIgnoredObjectsAppService _ignoredObjectsAppService;
        private readonly IDirectoriesAppService _directoriesAppService;

        public DirectoryIgnoredObjectsController(IDirectoryIgnoredObjectsAppService ignoredObjectsAppService, IDirectoriesAppService directoriesAppService)
        {
            _ignoredObjectsAppService = ignoredObjectsAppService;
            _directoriesAppService = directoriesAppService;
        }

        /// <summary>
        /// Runs in an ABP unit of work without a database transaction, because the action only
        /// reads.
        /// </summary>
        [UnitOfWork(isTransactional:false)]
        public async Task<IActionResult> Index()
        {
            var viewModel = new IgnoredObjectsViewModel();

            // Setting MaxResultCount to Int32.MaxValue asks for all directories in one page rather
            // than a default page size.
            var directories = await _directoriesAppService
                .GetAll(new GetDirectoriesRequest { MaxResultCount = Int32.MaxValue });

            viewModel.Directories.AddRange(directories.Items);

            return View(viewModel);
        }

        [UnitOfWork(isTransactional:false)]
        public async Task<ActionResult> EditModal(Guid ignoredObjectId)
        {
            var viewModel = new EditIgnoredObjectViewModel();

            var objEdit = await _ignoredObjectsAppService.Get(ignoredObjectId);
            // The object is mapped into the model before the directory list is added, so the
            // partial gets both its saved values and the directories to choose from.
            viewModel.FromDomain(objEdit);

            var directories = await _directoriesAppService
                .GetAll(new GetDirectoriesRequest { MaxResultCount = Int32.MaxValue });

            viewModel.Directories.AddRange(directories.Items);

            return PartialView("_EditModal",viewModel);
        }
    }
}
