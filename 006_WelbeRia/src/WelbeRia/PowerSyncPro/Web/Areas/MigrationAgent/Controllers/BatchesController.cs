/*
 * Serves the MigrationAgent batch pages: a full index page and two partial views that show one
 * batch in a modal. Each action reads through the injected application services, copies the
 * results into a view model and returns a Razor view or partial view. Every action also loads the
 * full directory list into the model. The actions only read and change nothing.
 */
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.MigrationAgent;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Controllers
{
    [Area("MigrationAgent")]
    public class BatchesController : PowerSyncProControllerBase
    {
        private readonly IDirectoriesAppService _directoriesAppService;
        private readonly IBatchesAppService _batchesAppService;
        private readonly IRunbooksAppService _runbooksAppService;
        private readonly IBatchRunbooksAppService _batchRunbooksAppService;
        private readonly ITimezoneTypesAppService _timezoneTypesAppService;
        public BatchesController(IDirectoriesAppService directoriesAppService, 
            IBatchesAppService batchesAppService, 
            IRunbooksAppService
            runbooksAppService, 
            ITimezoneTypesAppService 
            timezoneTypesAppService, 
            IBatchRunbooksAppService batchRunbooksAppService)
        {
            _directoriesAppService = directoriesAppService;
            _batchesAppService = batchesAppService;
            _runbooksAppService = runbooksAppService;
            _timezoneTypesAppService = timezoneTypesAppService;
            _batchRunbooksAppService = batchRunbooksAppService;
        }

        /// <summary>
        /// Runs the action in a non-transactional ABP unit of work, which is enough because it only
        /// reads.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            var model = new BatchesViewModel();

            // MaxResultCount set to int.MaxValue asks for all directories in one page instead of
            // the default page size.
            var fromDirectories = await _directoriesAppService.GetAll(new GetDirectoriesRequest() { MaxResultCount = int.MaxValue });
            model.Directories.AddRange(fromDirectories.Items);

            // Timezones come from a synchronous call, unlike the directory list.
            model.Timezones.AddRange(_timezoneTypesAppService.Get());
            return View(model);
        }

        [UnitOfWork(false)]
        public async Task<IActionResult> EditModal(Guid batchId)
        {
            var taskDto = await _batchesAppService.Get(batchId);
            // Overwrites the returned DTO's Id with the requested batchId, so the model always
            // carries the id that was asked for, whatever Get put there.
            taskDto.Id = batchId;

            var model = new EditBatchViewModel();
            model.Batch = taskDto;

            var fromDirectories = await _directoriesAppService.GetAll(new GetDirectoriesRequest() { MaxResultCount = int.MaxValue });
            model.Directories.AddRange(fromDirectories.Items);

            // Returns a partial view without a layout, so the result can be placed inside a modal
            // on an existing page.
            return PartialView("_EditModal", model);
        }

        [UnitOfWork(false)]
        public async Task<IActionResult> ViewModal(Guid batchId)
        {
            var taskDto = await _batchesAppService.Get(batchId);
            // Loads the same data in the same way as EditModal; only the partial view that renders
            // it differs.
            taskDto.Id = batchId;

            var model = new EditBatchViewModel();
            model.Batch = taskDto;

            var fromDirectories = await _directoriesAppService.GetAll(new GetDirectoriesRequest() { MaxResultCount = int.MaxValue });
            model.Directories.AddRange(fromDirectories.Items);

            return PartialView("_ViewModal", model);
        }
    }
}
