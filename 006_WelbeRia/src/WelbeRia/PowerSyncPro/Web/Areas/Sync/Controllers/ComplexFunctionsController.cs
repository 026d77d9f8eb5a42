/*
 * Serves the sync area's pages for complex functions. Index renders the full list of directories
 * and functions, while FunctionEditor and ViewModal load one function and render it into a modal
 * partial. DownLoadAsCsv returns the app service's CSV export as a file download. All data comes
 * from the two injected app services, and the controller keeps no state of its own.
 */
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.ComplexFunctions;
using WelbeRia.PowerSyncPro.ComplexFunctions.Dto;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.ComplexFunctions;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers;

[Area("sync")]
public class ComplexFunctionsController: PowerSyncProControllerBase
{
    private readonly IDirectoriesAppService _directoryAppService;
    private readonly IComplexFunctionsAppService _complexFunctionsAppService;

    public ComplexFunctionsController(IDirectoriesAppService directoryAppService,
        IComplexFunctionsAppService complexFunctionsAppService)
    {
        _directoryAppService = directoryAppService;
        _complexFunctionsAppService = complexFunctionsAppService;
    }

    /// <summary>
    /// Runs the action in a non-transactional ABP unit of work, since the action only reads data.
    /// </summary>
    [UnitOfWork(false)]
    public async Task<IActionResult> Index()
    {
        // Setting MaxResultCount to int.MaxValue asks for every directory in one page, so the view
        // is not cut off at the default page size.
        var viewModel = new ComplexFunctionsViewModel
        {
            Directories = (await _directoryAppService.GetAll(new GetDirectoriesRequest
            {
                MaxResultCount = int.MaxValue
            })).Items,
            Functions = _complexFunctionsAppService.GetAll().Items
        };

        return View(viewModel);
    }
    
    [UnitOfWork(false)]
    public async Task<IActionResult> FunctionEditor(int functionId)
    {
        var viewModel = new ComplexFunctionEditorViewModel();
        // Fetches both the display DTO and the edit DTO for the same id; the view model needs
        // both.
        viewModel.Function = await _complexFunctionsAppService.Get(new EntityDto
        {
            Id = functionId
        });

        viewModel.EditFunction = await _complexFunctionsAppService.GetForEdit(functionId);

        return PartialView("_FunctionEditorModal", viewModel);
    }

    [UnitOfWork(false)]
    public async Task<IActionResult> ViewModal(int functionId)
    {
        var viewModel = new ComplexFunctionEditorViewModel();
        viewModel.Function = await _complexFunctionsAppService.Get(new EntityDto
        {
            Id = functionId
        });

        viewModel.EditFunction = await _complexFunctionsAppService.GetForEdit(functionId);

        // Loads the same data as FunctionEditor and differs only in the partial view it renders.
        return PartialView("_ViewModal", viewModel);
    }
    
    [UnitOfWork(false)]
    public async Task<IActionResult> DownLoadAsCsv(GetComplexFunctionsRequest request)
    {
        var csvOutput = await _complexFunctionsAppService.ExportDataAsCsv(request);

        var contentType = "text/csv";
        var fileName = "ComplexExpressionList.csv";
        // GetBytes writes no UTF-8 byte-order mark into the file.
        var fileContent = System.Text.Encoding.UTF8.GetBytes(csvOutput);

        return File(fileContent, contentType, fileName);
    }
}
