/*
 * Serves the map-rule pages of the sync area: a list page, an edit modal for one rule, and two CSV
 * downloads. Each action runs as a non-transactional unit of work and only reads through the
 * injected application services. The edit modal chains its lookups: the rule supplies the profile
 * id, and the profile supplies the directory ids and object type that filter the attribute lists.
 * Both downloads take a CSV string from the map-rules service and return it as a UTF-8 file
 * attachment.
 */
using Abp.Application.Services.Dto;
using Abp.Domain.Uow;

using WelbeRia.PowerSyncPro.ComplexFunctions;
using WelbeRia.PowerSyncPro.ComplexFunctions.Dto;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectorySchema;
using WelbeRia.PowerSyncPro.DirectorySchema.Dto;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;
using WelbeRia.PowerSyncPro.SimpleExpressions;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SyncProfiles;

using Microsoft.AspNetCore.Mvc;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class SyncMapRulesController : PowerSyncProControllerBase
    {
        private readonly ISyncProfilesAppService _syncProfilesAppService;
        private readonly ISimpleExpressionsAppService _simpleExpressionsAppService;
        private readonly IComplexFunctionsAppService _complexFunctionsAppService;
        private readonly ISyncMapRulesAppService _syncMapRulesAppService;
        private readonly IAttributeAppService _attributesAppService;

        public SyncMapRulesController(
            ISyncProfilesAppService syncProfilesAppService,
            IComplexFunctionsAppService complexFunctionsAppService,
            ISyncMapRulesAppService syncMapRulesAppService,
            IAttributeAppService attributesAppService,
            ISimpleExpressionsAppService simpleExpressionsAppService)
        {
            _syncProfilesAppService = syncProfilesAppService;
            _complexFunctionsAppService = complexFunctionsAppService;
            _syncMapRulesAppService = syncMapRulesAppService;
            _attributesAppService = attributesAppService;
            _simpleExpressionsAppService = simpleExpressionsAppService;
        }

        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            var viewModel = new MapRulesViewModel();
            // Int32.MaxValue as the page size asks for every sync profile in one page, so the
            // view's list is not cut short at a default page size.
            viewModel.SyncProfiles = (await _syncProfilesAppService.GetSyncProfilesAsync(new GetSyncProfilesRequest { MaxResultCount = Int32.MaxValue })).Items;

            var simpleExpressions = await _simpleExpressionsAppService.GetSimpleExpressionsAsync(new GetSimpleExpressionsRequest { MaxResultCount = Int32.MaxValue });
            viewModel.SimpleExpressions = simpleExpressions.Items;

            return View(viewModel);
        }

        [UnitOfWork(false)]
        public async Task<ActionResult> EditModal(int syncMapRuleId)
        {
            // The rule must be loaded first, because its SyncProfileId drives both the profile
            // lookup and the complex-function request below.
            var syncMapRule = await _syncMapRulesAppService.GetSyncMapRuleForEditAsync(syncMapRuleId);

            // The profile gives the source and target directory ids and the match object type used
            // for the two attribute lists.
            var syncProfile = await _syncProfilesAppService.GetSyncProfileForEditAsync(syncMapRule.SyncProfileId, true);

            var viewModel = new MapRuleEditModel();

            // editModel and viewModel are the same instance, so fields set through editModel reach
            // the partial view.
            MapRuleEditModel editModel = viewModel;

            var complexFunctionsRequest = new GetComplexFunctionsForSyncProfileRequest();
            complexFunctionsRequest.SyncProfileId = syncMapRule.SyncProfileId;
            // Only attribute-mapping complex functions belonging to this rule's profile are
            // offered.
            complexFunctionsRequest.ComplexFunctionType = ComplexFunctionType.AttributeMapping;
            var complexFunctions = await _complexFunctionsAppService.GetComplexFunctionsAsync(complexFunctionsRequest);
            editModel.ComplexFunctions = complexFunctions.Items;

            editModel.SyncMapRule = syncMapRule;

            // Simple expressions are not filtered by profile; the full list is loaded in one page,
            // as on the index page.
            var simpleExpressions = await _simpleExpressionsAppService.GetSimpleExpressionsAsync(new GetSimpleExpressionsRequest { MaxResultCount = Int32.MaxValue });
            editModel.SimpleExpressions = simpleExpressions.Items;

            // Source attributes are all attributes of the source directory, with no object-type
            // filter.
            var attributesFormAppService = await _attributesAppService.GetAttributesAsync(new GetAttributesForDirectoryRequest { DirectoryId = syncProfile.SourceDirectoryId });
            editModel.AttributesFormDirectory = attributesFormAppService.Items;

            var attributesToAppService = await _attributesAppService.GetAttributesAsync(new GetAttributesForDirectoryAndMatchObjectTypeRequest { DirectoryId = syncProfile.TargetDirectoryId, MatchObjectType = syncProfile.MatchObjectType, IncludeSystemAttributes = true });
            // Target attributes include system attributes but drop distinguishedName, matched
            // ignoring case, so "DistinguishedName" is excluded as well.
            editModel.AttributesToDirectory = attributesToAppService.Items.Where(c => !c.Name.Equals("distinguishedName", StringComparison.OrdinalIgnoreCase)).ToList();

            return PartialView("_EditModal", viewModel);
        }

        [UnitOfWork(false)]
        public IActionResult DownLoadTemplate()
        {
            var csvContent = _syncMapRulesAppService.ExportTemplate();
            // Encoding.UTF8.GetBytes writes no byte-order mark, so the file starts directly with
            // the CSV text.
            var fileBytes = System.Text.Encoding.UTF8.GetBytes(csvContent);
            string contentType = "text/csv";
            string fileName = "SyncMapRulesImportTemplate.csv";

            return File(fileBytes, contentType, fileName);
        }

        [UnitOfWork(false)]
        public async Task<IActionResult> DownLoadAsCsv(GetSyncMapRulesRequest request)
        {
            // The request is model-bound from the incoming query or form, and its filters are
            // passed unchanged to the export.
            var csvContent = await _syncMapRulesAppService.ExportTAsync(request);

            byte[] fileBytes = System.Text.Encoding.UTF8.GetBytes(csvContent);
            string contentType = "text/csv";
            string fileName = "SyncMapRulesList.csv";

            return File(fileBytes, contentType, fileName);
        }
    }
}
