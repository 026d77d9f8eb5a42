/*
 * Shows the migration progress page. It first loads batches, then runbooks, each through its app
 * service with a default request. It puts both Items lists into a RunbookProgressViewModel and
 * renders the conventional Index view.
 */
using Abp.AspNetCore.Mvc.Authorization;
using Abp.Domain.Uow;
using Abp.ObjectMapping;
using WelbeRia.PowerSyncPro.Authorization;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.Filters;
using WelbeRia.PowerSyncPro.MigrationAgent;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using WelbeRia.PowerSyncPro.Services;
using WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Controllers;

[Area("MigrationAgent")]
public class MigrationProgressController : PowerSyncProControllerBase
{
    private readonly IBatchesAppService _batchesAppService;
    private readonly IRunbooksAppService _runbooksAppService;

    public MigrationProgressController(
        IBatchesAppService batchesAppService, IRunbooksAppService runbooksAppService)
    {
        _batchesAppService = batchesAppService;
        _runbooksAppService = runbooksAppService;
    }

    /// <summary>
    /// The unit of work is non-transactional because the action only reads batches and runbooks.
    /// </summary>
    [UnitOfWork(false)]
    public async Task<IActionResult> Index()
    {
        var viewModel = new RunbookProgressViewModel();
        var result = await _batchesAppService.GetAllAsync(new BatchRequestDto());
        viewModel.Batches = result.Items;

        var runbooks = await _runbooksAppService.GetAllAsync(new RunbookRequestDto());
        viewModel.Runbooks = runbooks.Items;   
        viewModel.ParentPageName = "Migration Progress";
        // By convention this resolves to
        // Areas/MigrationAgent/Views/MigrationProgress/Index.cshtml. The dashboard names that same
        // file by path, so moving or renaming it breaks both pages.
        return View(viewModel);
    }
}
