/*
 * Backs the migration progress detail page in the MigrationAgent area and its CSV export. Index
 * gathers every batch and the runbook names for the page's filter lists, and copies the runbook,
 * phase and status query values back onto the model so the page opens with those filters set.
 * DownloadCsv passes the bound request to the migration progress service, which builds the CSV
 * text, and returns that text as a file download.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.MigrationAgent;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Controllers
{
    [Area("MigrationAgent")]
    public class MigrationProgressDetailController : PowerSyncProControllerBase
    {
        private readonly IBatchesAppService _batchesAppService;
        private readonly IRunbooksAppService _runbooksAppService;
        private readonly IMigrationProgressAppService _migrationProgressAppService;
        public MigrationProgressDetailController(
          IBatchesAppService batchesAppService,
          IRunbooksAppService runbooksAppService,
          IMigrationProgressAppService migrationProgressAppService)
        {
            _batchesAppService = batchesAppService;
            _runbooksAppService = runbooksAppService;
            _migrationProgressAppService = migrationProgressAppService;
        }
        public async Task<IActionResult> Index([FromQuery] Guid? runbookId, [FromQuery] string? phase, [FromQuery] string? status)
        {
            var viewModel = new MigrationProgressDetailViewModel();
            // Both lists are fetched with empty requests, so the incoming query values do not
            // narrow them; only the three filter fields carry those values.
            viewModel.Batches = (await _batchesAppService.GetAllBatchesAsync(new GetAllBatchesRequest())).Items;
            viewModel.Runbooks = (await _runbooksAppService.GetRunbookNamesAsync(new GetRunbookNameRequest())).Items;
            viewModel.RunbookId = runbookId;
            viewModel.Phase = phase;
            viewModel.Status = status;
            return View(viewModel);
        }
        [UnitOfWork(isTransactional: false)]
        public async Task<IActionResult> DownloadCsv(GetAllMigrationProgressDetailRequest input)
        {
            var fileStreamResult = await _migrationProgressAppService.CreateCsv(input);
            // CreateCsv returns text; GetBytes encodes it as UTF-8 without a byte order mark, and
            // every export gets the same fixed file name.
            byte[] data = Encoding.UTF8.GetBytes(fileStreamResult);
            string mimeType = "text/csv";
            string fileName = "PSP Migration Progress Report.csv";
            return File(data, mimeType, fileName);
        }
    }
}
