/*
 * Serves the "sync" area pages for simple expressions: an index page, edit and view modal
 * fragments, and a CSV download. Each page action loads the full simple expression and rewrite
 * function lists from application services into a view model, and the modals also load one
 * expression by id. The CSV action gets text from the expression service and returns it as a file.
 * Every action is marked UnitOfWork(false), which in ABP turns off the automatic unit of work
 * around it.
 */
using System.Text;
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SimpleExpressions;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.SimpleExpressions;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;
using Microsoft.AspNetCore.Mvc;
using Abp.Domain.Uow;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers;

/// <summary>
/// Routes these actions under the "sync" area, so views and partials resolve from that area's
/// folders.
/// </summary>
[Area("sync")]
public class SimpleExpressionsController : PowerSyncProControllerBase
{
    private readonly ISimpleExpressionsAppService _simpleExpressionAppService;
    private readonly IRewriteFunctionsAppService _rewriteFunctionsAppService;
    private readonly ISimpleExpressionsAppService _simpleExpressionsAppService;

    public SimpleExpressionsController(ISimpleExpressionsAppService simpleExpressionAppService,
         IRewriteFunctionsAppService rewriteFunctionsAppService,
            ISimpleExpressionsAppService simpleExpressionsAppService)
    {
        _simpleExpressionAppService = simpleExpressionAppService;
        _rewriteFunctionsAppService = rewriteFunctionsAppService;
        _simpleExpressionsAppService = simpleExpressionsAppService;
    }

    [UnitOfWork(false)]
    public async Task<IActionResult> Index()
    {
        var viewModel = new SimpleExpressionViewModel
        {
            RewriteFunctions = (await _rewriteFunctionsAppService.GetAllForDataTablesAsync()).Items,
            SimpleExpressions = _simpleExpressionsAppService.GetAllForDataTablesAsync().Result.Items
        };
        return View(viewModel);
    }

    [UnitOfWork(false)]
    public async Task<ActionResult> EditModal(int simpleExpressionId)
    {
        var requestSimpleExpression = await _simpleExpressionAppService.GetAsync(simpleExpressionId);
        var viewModel = new EditSimpleExpressionViewModel
        {
            SimpleExpressions = _simpleExpressionsAppService.GetAllForDataTablesAsync().Result.Items,
            RewriteFunctions = (await _rewriteFunctionsAppService.GetAllForDataTablesAsync()).Items,
            SimpleExpression = requestSimpleExpression
        };
        // A partial view renders without the layout, giving an HTML fragment that can be loaded
        // into a modal.
        return PartialView("_EditModal", viewModel);
    }

    [UnitOfWork(false)]
    public async Task<ActionResult> ViewModal(int simpleExpressionId)
    {
        var requestSimpleExpression = await _simpleExpressionAppService.GetAsync(simpleExpressionId);
        var viewModel = new EditSimpleExpressionViewModel
        {
            SimpleExpressions = _simpleExpressionsAppService.GetAllForDataTablesAsync().Result.Items,
            RewriteFunctions = (await _rewriteFunctionsAppService.GetAllForDataTablesAsync()).Items,
            SimpleExpression = requestSimpleExpression
        };
        // Uses the same view model as EditModal, with only the partial template differing, so a
        // change to that model affects both modals.
        return PartialView("_ViewModal", viewModel);
    }

    [UnitOfWork(false)]
    public async Task<IActionResult> DownLoadAsCsv(GetSimpleExpressionsRequest request)
    {
        // The request is handed to the service unchanged.
        var csvText = await _simpleExpressionAppService.GenerateAsCsv(request);
        // Encoding.UTF8.GetBytes writes no byte-order mark.
        var fileContents = Encoding.UTF8.GetBytes(csvText);
        var contentType = "text/csv";
        var fileName = "SimpleExpressionList.csv";

        // Passing a file name marks the response as an attachment, so the browser saves it as
        // SimpleExpressionList.csv.
        return File(fileContents, contentType, fileName);
    }
}
