/*
 * Serves the directory pages of the "sync" area: a full index page and two partial modals for
 * editing and viewing one directory. Each action pulls data from several app services and packs it
 * into a view model for its Razor view. The modal actions first load the directory by id, then map
 * it onto a fresh model, then add agent data (and, for editing, attribute data) fetched
 * separately.
 */
using Abp.UI;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.DirectorySchema;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.DirectoriesConfig;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Uow;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class DirectoriesController : PowerSyncProControllerBase
    {
        private readonly IDirectoryTypesAppService _directoryTypesAppService;
        private readonly IDirectoriesAppService _directoriesAppService;
        private readonly IAttributeAppService _attributeAppService;
        private readonly IAgentsAppService _agentsAppService;
        private readonly IBulkEnrollmentTokenAppService _bulkEnrollmentTokenAppService;

        public DirectoriesController(
            IDirectoryTypesAppService directoryTypesAppService,
            IDirectoriesAppService directoriesAppService,
            IAttributeAppService attributeAppService,
            IAgentsAppService agentsAppService, IBulkEnrollmentTokenAppService bulkEnrollmentTokenAppService)
        {
            _directoryTypesAppService = directoryTypesAppService;
            _directoriesAppService = directoriesAppService;
            _attributeAppService = attributeAppService;
            _agentsAppService = agentsAppService;
            _bulkEnrollmentTokenAppService = bulkEnrollmentTokenAppService;
        }

        /// <summary>
        /// The ABP attribute's constructor argument is isTransactional, so this action runs in a
        /// non-transactional unit of work while it only reads data.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            DirectoriesViewModel viewModel = new DirectoriesViewModel()
            {
                DirectoryTypes = _directoryTypesAppService.GetAllDirectoryTypes(),
                Attributes = (await _attributeAppService.GetAttributeForDirectoryType(new DirectorySchema.Dto.GetAttributesForDirectoryTypeRequest{  DirectoryType = DirectoryType.VeloCloud})).Items,
                Agents = await _agentsAppService.GetAgentsByDirectoryId(null)
            };

            return View(viewModel);
        }

        [UnitOfWork(false)]
        public async Task<ActionResult> EditModal(int directoryId)
        {
            var directory = await _directoriesAppService.Get(directoryId);

            //map to EditDirectoryModalViewModel
            EditDirectoryModalViewModel model = new EditDirectoryModalViewModel();
            // Mapping fills the existing model, so Attributes and Agents are set afterwards and
            // keep the separately loaded values.
            ObjectMapper.Map(directory, model);
            model.Attributes = (await _attributeAppService.GetAttributesForDirectory(new DirectorySchema.Dto.GetAttributesForDirectoryRequest { DirectoryId = directoryId })).Items.ToList();
            model.Agents = await _agentsAppService.GetAgentsByDirectoryId(directory.Id);

            return PartialView("_EditModal", model);
        }

        [UnitOfWork(false)]
        public async Task<ActionResult> ViewModal(int directoryId)
        {
            var directory = await _directoriesAppService.Get(directoryId);

            //map to ViewDirectoryViewModel
            ViewDirectoryViewModel model = new ViewDirectoryViewModel();
            // The mapped directory is fetched again by the same id, not taken from the variable
            // loaded above.
            ObjectMapper.Map(await _directoriesAppService.Get(directoryId), model);
            model.Agents = await _agentsAppService.GetAgentsByDirectoryId(directory.Id);

            return PartialView("_ViewModal", model);
        }


    }
}
