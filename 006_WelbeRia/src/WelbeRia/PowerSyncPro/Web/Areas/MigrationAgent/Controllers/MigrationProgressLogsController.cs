/*
 * Backs the migration agent logs page and its CSV export. Index fills the view with runbook names
 * and the severities a user can pick, then copies the runbook, phase, agent, logon name and
 * severity query values onto the model so the page opens pre-filtered. DownloadCsv passes the
 * bound log request to the runbook logs service and returns the CSV text it produces as a
 * download.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.Logging;
using WelbeRia.PowerSyncPro.MigrationAgent;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Controllers
{
    [Area("MigrationAgent")]
    public class MigrationProgressLogsController : PowerSyncProControllerBase
    {
        private readonly IRunbooksAppService _runbooksAppService;
        private readonly IRunbookLogsAppService _runbookLogsAppService;
        public MigrationProgressLogsController(
            IRunbooksAppService runbooksAppService,
            IRunbookLogsAppService runbookLogsAppService)
        {
            _runbooksAppService = runbooksAppService;
            _runbookLogsAppService = runbookLogsAppService;
        }
        public async Task<IActionResult> Index(
                                               [FromQuery] Guid? runbookId,
                                               [FromQuery] RunbookPhase? phase,
                                               [FromQuery] Guid? agentId,
                                               [FromQuery] string? logonName,
                                               [FromQuery] string? severity
                                               )
        {
            var viewModel = new MigrationProgressLogViewModel();
            viewModel.Runbooks = (await _runbooksAppService.GetRunbookNamesAsync(new GetRunbookNameRequest())).Items;
            // Lists every LogEntryType value except Undefined, in the order Enum.GetValues gives
            // them, so Undefined is never offered as a severity choice.
            viewModel.Severities = Enum.GetValues(typeof(LogEntryType))
                                   .Cast<LogEntryType>()
                                   .Where(t => t != LogEntryType.Undefined)
                                   .ToList();
            viewModel.RunbookId = runbookId;
            viewModel.Phase = phase;
            viewModel.AgentId = agentId;
            viewModel.LogonName = logonName;
            viewModel.Severity = severity;
            return View(viewModel);
        }
        [UnitOfWork(isTransactional: false)]
        public async Task<IActionResult> DownloadCsv(GetMigrationProgressLogsRequest input)
        {
            var fileStreamResult = await _runbookLogsAppService.CreateCsv(input);
            // Encoded as UTF-8 with no byte order mark; every download gets the same fixed file
            // name.
            byte[] data = Encoding.UTF8.GetBytes(fileStreamResult);
            string mimeType = "text/csv";
            string fileName = "PSP Agent Logs.csv";
            return File(data, mimeType, fileName);
        }
    }
}
