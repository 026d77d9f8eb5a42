/*
 * Serves the failed-communications page of the MigrationAgent area and its CSV export. Index loads
 * the directory list into the view model. DownloadCsv calls PagingEnabled(true) on the incoming
 * request, asks the failed-communications service for CSV text, and returns that text UTF-8
 * encoded as a file download.
 */
using System.Text;
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Controllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using WelbeRia.PowerSyncPro.Web.Models.Agents;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.Agents.Dto;
using Abp.Domain.Uow;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Controllers
{
    [Area("MigrationAgent")]
    public class AgentsFailedCommunicationsController(IAgentsFailedCommunicationsAppService agentsFailedCommunicationsAppService, IDirectoriesAppService directoriesAppService) : PowerSyncProControllerBase
    {
        private readonly IAgentsFailedCommunicationsAppService _agentsFailedCommunicationsAppService = agentsFailedCommunicationsAppService;
        private readonly IDirectoriesAppService _directoriesAppService = directoriesAppService;

        public async Task<IActionResult> Index()
        {
            var model = new AgentsFailedCommunicationsViewModel();
            model.DirectoriesList = await _directoriesAppService.GetDirectoriesListAsync();
            return View(model);
        }


        /// <summary>
        /// The unit of work for this action is marked non-transactional, as in the agents export.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> DownloadCsv(GetFailedCommunicationRequest request)
        {
            // This runs before the service call, so the export is built from the request after the
            // change.
            request.PagingEnabled(true);
            var result = await _agentsFailedCommunicationsAppService.GetFailedCommunicationsCsv(request);
            var fileBytes = Encoding.UTF8.GetBytes(result);
            var contentType = "text/csv";
            var fileName = "PSP Failed Communication Log.csv";
            return File(fileBytes, contentType, fileName);
        }
    }
}
