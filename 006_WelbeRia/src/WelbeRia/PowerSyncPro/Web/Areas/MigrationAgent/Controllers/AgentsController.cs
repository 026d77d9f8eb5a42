/*
 * Serves the agents page of the MigrationAgent area and its CSV download. Index fills a view model
 * with three filter option lists from the app service. DownloadCsv passes the bound request
 * straight to the service's CSV export and returns the resulting text as a file.
 */
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.Web.Models.Agents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Text;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Agents.Dto;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.NewtonsoftJson;
using Newtonsoft.Json;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Controllers
{
    [Area("MigrationAgent")]
    public class AgentsController(IAgentsAppService agentsAppService) : PowerSyncProControllerBase
    {
        private readonly IAgentsAppService _agentsAppService = agentsAppService;

        public async Task<IActionResult> Index()
        {
            var model = new AgentsViewModel();
            // All three filter lists are requested with includeTrashed set to true, and each call
            // is awaited before the next one starts.
            model.SelectedTargetSystems = await _agentsAppService.GetTargetSystemFilter(includeTrashed: true);
            model.SelectedStates = await _agentsAppService.GetStatusesFilter(includeTrashed: true);
            model.SelectedTypes = await _agentsAppService.GetTypesFilter(includeTrashed: true);
            return View(model);
        }

        [UnitOfWork(false)]
        public async Task<IActionResult> DownloadCsv(GetAgentsRequest input)
        {
            var accountsCsv = await _agentsAppService.CsvExport(input);
            // UTF8.GetBytes writes no byte order mark, so the file holds only the encoded CSV
            // text.
            var fileBytes = Encoding.UTF8.GetBytes(accountsCsv);
            var contentType = "text/csv";
            var fileName = "PSP Agents.csv";
            return File(fileBytes, contentType, fileName);
        }
    }
}
