/*
 * Renders the sync area's import containers jobs page with a view model that holds every
 * configured directory.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class ImportContainersJobsController : PowerSyncProControllerBase
    {
        private readonly IDirectoriesAppService _directoriesAppService;

        public ImportContainersJobsController(IDirectoriesAppService directoriesAppService)
        {
            _directoriesAppService = directoriesAppService;
        }

        /// <summary>
        /// No database transaction is opened, because the action only reads the directory list.
        /// </summary>
        [UnitOfWork(isTransactional:false)]
        public async Task<IActionResult> Index()
        {
            var viewModel = new ImportContainersJobsViewModel();

            // Passing Int32.MaxValue as MaxResultCount fetches all directories in one request, so
            // the view is not limited to the first page.
            var directories = await _directoriesAppService
                .GetAll(new GetDirectoriesRequest { MaxResultCount = Int32.MaxValue });
            viewModel.Directories.AddRange(directories.Items);

            return View(viewModel);
        }
    }
}
