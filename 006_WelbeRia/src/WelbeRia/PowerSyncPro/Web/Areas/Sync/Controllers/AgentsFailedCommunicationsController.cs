/*
 * Serves the failed-communications page and its CSV export in the sync area. Index loads directory
 * id and name pairs so the view can offer them. DownloadCsv takes the same request filters, asks
 * the failed-communications service for its output as text and returns that text to the browser as
 * a file download.
 */
using System.Text;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Agents.Dto;
using WelbeRia.PowerSyncPro.Commons;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.Web.Models.Agents;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class AgentsFailedCommunicationsController : PowerSyncProControllerBase
    {
        private readonly IAgentsFailedCommunicationsAppService _agentsFailedCommunicationsAppService;
        private readonly IDirectoriesAppService _directoriesAppService;

        public AgentsFailedCommunicationsController(IAgentsFailedCommunicationsAppService agentsFailedCommunicationsAppService, IDirectoriesAppService directoriesAppService)
        {
            _agentsFailedCommunicationsAppService = agentsFailedCommunicationsAppService;
            _directoriesAppService = directoriesAppService;
        }

        public async Task<IActionResult> Index()
        {
            AgentsFailedCommunicationsViewModel viewModel = new AgentsFailedCommunicationsViewModel();
            var directoryIdNames = await _directoriesAppService.GetDirectoryIdNames();
            viewModel.Directories = directoryIdNames;
            return View(viewModel);
        }

        /// <summary>
        /// ABP's UnitOfWork attribute with false makes the unit of work around this action
        /// non-transactional.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> DownloadCsv(GetFailedCommunicationRequest request)
        {
            // Paging is turned off before the call, so the service is asked for the whole filtered
            // result rather than a single page.
            request.IsPaged = false;
            var csvContent = await _agentsFailedCommunicationsAppService.GetAgentFailedCommunications(request);

            // The CSV text is turned into UTF-8 bytes and sent as a text/csv attachment under the
            // fixed file name below.
            byte[] bomPlusData = Encoding.UTF8.GetBytes(csvContent);
            var contentType = "text/csv";
            var fileName = "PSP Failed Communication Log.csv";
            return File(bomPlusData, contentType, fileName);
        }

    }
}
