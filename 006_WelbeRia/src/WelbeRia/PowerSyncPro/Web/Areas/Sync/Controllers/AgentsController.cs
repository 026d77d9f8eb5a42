/*
 * Serves the agents page in the sync area. Index asks the agents app service, one awaited call
 * after another, for agent types, operating systems and agent directories, passing false to each.
 * It puts them on a new view model, turns the directory filter on and renders the default view.
 */
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Commons;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.Web.Models.Agents;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class AgentsController : PowerSyncProControllerBase
    {
        private readonly IAgentsAppService _agentsAppService;

        public AgentsController(IAgentsAppService agentsAppService)
        {
            _agentsAppService = agentsAppService;
        }

        public async Task<IActionResult> Index()
        {
            AgentsViewModel viewModel = new AgentsViewModel();
            var agentTypesList = await _agentsAppService.GetAgentTypes(false);
            viewModel.AgentTypes = agentTypesList;
            viewModel.OperatingSystems = await _agentsAppService.GetOperatingSystems(false);
            viewModel.Directories = await _agentsAppService.GetAgentDirectories(false);
            viewModel.ShowDirectoryFilter = true;
            return View(viewModel);
        }

    }
}
