/*
 * Serves the Check Translation Entries page: Index loads the operational directory configurations
 * into a view model for the page, and DownloadCsv turns a filter request into a CSV file download.
 * Both actions pass all data work to the injected app services and only shape the results for the
 * response.
 */
using Abp.AspNetCore.Mvc.Authorization;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Authorization;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.Messages.Dtos;
using WelbeRia.PowerSyncPro.MigrationAgent;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DirectoryAppConstants = WelbeRia.PowerSyncPro.DirectoryConfig.DirectoryAppConstants;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Controllers;

[Area("MigrationAgent")]
public class CheckTranslationEntriesController : PowerSyncProControllerBase
{
    private readonly IDirectoriesAppService _directoriesAppService;
    private readonly ICheckTranslationEntriesAppService _checkTranslationEntriesAppService;

    public CheckTranslationEntriesController(
        IDirectoriesAppService directoriesAppService,
        ICheckTranslationEntriesAppService checkTranslationEntriesAppService)
    {
        _directoriesAppService = directoriesAppService;
        _checkTranslationEntriesAppService = checkTranslationEntriesAppService;
    }

    /// <summary>
    /// Runs inside a non-transactional unit of work, because the action only reads data.
    /// </summary>
    [UnitOfWork(false)]
    public async Task<IActionResult> Index()
    {
        var viewModel = new CheckTranslationEntriesViewModel();
        // Setting MaxResultCount to int.MaxValue asks for every operational directory in one page,
        // so the page's directory list is not cut short by the request's paging.
        var dirCfg = await _directoriesAppService.GetFilteredOperationalDirectoriesConfigsAsync(new GetDirectoriesRequest
        {
            MaxResultCount = int.MaxValue,
            Type = GetDirectoriesRequest.DirectoryTypes.Operational
        });

        viewModel.Directories = dirCfg.Items.ToList();
        viewModel.ParentPageName = "Check Translation Entries";
        return View(viewModel);
    }

    // Export endpoint
    [UnitOfWork(false)]
    public async Task<IActionResult> DownloadCsv(GetCheckTranslationEntriesRequest request)
    {
        // The service returns the whole report as one string. Encoding.UTF8.GetBytes adds no
        // byte-order mark, so the file starts directly with the CSV text.
        var csvContent = await _checkTranslationEntriesAppService.GenerateCsvAsync(request);
        var bytes = Encoding.UTF8.GetBytes(csvContent);
        // Giving a download name makes the response an attachment with this fixed file name. The
        // name is the same for every filter the request carries.
        return File(bytes, "text/csv", "PSP Check Translation Entries Report.csv");
    }
}
