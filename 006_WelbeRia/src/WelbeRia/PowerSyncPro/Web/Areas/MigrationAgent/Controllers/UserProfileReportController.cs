/*
 * Backs the user profile report page in the MigrationAgent area. Index fills the view model with
 * two lists: the claim names gathered from agents, and the selectable fields. The selectable
 * fields merge directory attribute names with the report's own fixed fields. DownloadCsv hands the
 * bound request to the report service and returns the resulting CSV text as a UTF-8 file download.
 */
using Microsoft.AspNetCore.Mvc;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.UserProfileReport;
using WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models;
using WelbeRia.PowerSyncPro.UserProfileReport.Dto;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectorySchema.Dto;
using System.Linq;
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.Agents;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Controllers;

[Area("MigrationAgent")]
public class UserProfileReportController : PowerSyncProControllerBase
{
    private readonly IUserProfileReportAppService _userProfileReportAppService;
    private readonly IAgentsAppService _agentsAppService;
    private readonly IDirectoriesAppService _directoriesAppService;

    public UserProfileReportController(
        IUserProfileReportAppService userProfileReportAppService,
        IAgentsAppService agentsAppService,
        IDirectoriesAppService directoriesAppService)
    {
        _userProfileReportAppService = userProfileReportAppService;
        _agentsAppService = agentsAppService;
        _directoriesAppService = directoriesAppService;
    }

    public async Task<IActionResult> Index()
    {
        var agentList = await _directoriesAppService.GetActiveDirectoryAttributes();

        var fieldSelections = _userProfileReportAppService.GetFieldSelections();

        var model = new UserProfileReportViewModel();

        // These claim names fill SourceAttributes, which is a separate list from FieldSelections.
        var attributes = await _agentsAppService.GetUniqueClaimNamesFromAllAgentsAsync(true);
        model.SourceAttributes = attributes;

        // Concat keeps duplicates, so a name found in both lists appears twice. OrderBy uses the
        // default string comparer, so ["mail","cn"] plus ["Department"] sorts to cn, Department,
        // mail.
        model.FieldSelections = [.. agentList.Concat(fieldSelections).OrderBy(f => f)];

        return View(model);
    }

    /// <summary>
    /// The report is read without a transaction. The CSV is encoded as UTF-8 with no byte-order
    /// mark and sent as an attachment named User Profiles.csv.
    /// </summary>
    [UnitOfWork(isTransactional: false)]
    public async Task<IActionResult> DownloadCsv(GetUserProfileReportRequest request)
    {
        string csv = await _userProfileReportAppService.GetReport(request);
        var bytes = System.Text.Encoding.UTF8.GetBytes(csv);
        var contentType = "text/csv";
        var fileName = "User Profiles.csv";
        return File(bytes, contentType, fileName);
    }
}
