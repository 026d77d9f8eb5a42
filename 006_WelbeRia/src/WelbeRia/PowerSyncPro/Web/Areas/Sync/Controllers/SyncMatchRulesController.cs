/*
 * Serves the sync area's match rule pages and CSV downloads, passing data from the injected
 * application services into views and file responses. Index lists every sync profile. EditModal
 * builds its partial view from a match rule, that rule's sync profile, the profile directory's
 * attributes and the profile's complex functions. The two download actions turn CSV text from the
 * match rule service into UTF-8 files. The actions share no state beyond the services injected
 * through the constructor.
 */
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.SyncProfiles;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SyncProfiles;
using WelbeRia.PowerSyncPro.Storage;
using Abp.Application.Services.Dto;
using WelbeRia.PowerSyncPro.Customer;
using WelbeRia.PowerSyncPro.DirectorySchema;
using WelbeRia.PowerSyncPro.DirectorySchema.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Admin.Models;
using WelbeRia.PowerSyncPro.Web.Areas.Admin.Models.Community;
using WelbeRia.PowerSyncPro.Web.Models;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Abp.Domain.Uow;
using Microsoft.FeatureManagement.Mvc;
using WelbeRia.PowerSyncPro.FeatureFlagging;
using WelbeRia.PowerSyncPro.ContentMaintenance;
using Microsoft.EntityFrameworkCore;
using Abp.Threading;
using System.Text;
using WelbeRia.PowerSyncPro.ComplexFunctions;
using WelbeRia.PowerSyncPro.ComplexFunctions.Dto;
using GivenOptions = WelbeRia.PowerSyncPro.SyncProfiles.Dto.CreateOrEditMatchRuleDto.GivenOptions;
using MatchObjectType = WelbeRia.PowerSyncPro.SyncProfiles.MatchObjectType;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    [Area("sync")]
    public class SyncMatchRulesController : PowerSyncProControllerBase
    {
        /// <summary>
        /// Application services injected once per controller instance; every action reads through
        /// them and none of them changes these fields.
        /// </summary>
        private readonly ISyncProfilesAppService _syncProfilesAppService;
        private readonly ISyncMatchRulesAppService _syncMatchRulesAppService;
        private readonly IAttributeAppService _attributesAppService;
        private readonly IComplexFunctionsAppService _complexFunctionsAppService;
        public SyncMatchRulesController(ISyncProfilesAppService syncProfilesAppService, IAttributeAppService attributesAppService, ISyncMatchRulesAppService syncMatchRulesAppService, IComplexFunctionsAppService complexFunctionsAppService)
        {
            _syncProfilesAppService = syncProfilesAppService;
            _attributesAppService = attributesAppService;
            _syncMatchRulesAppService = syncMatchRulesAppService;
            _complexFunctionsAppService = complexFunctionsAppService;
        }

        /// <summary>
        /// The unit of work is opened without a database transaction.
        /// </summary>
        [UnitOfWork(isTransactional: false)]
        public async Task<IActionResult> Index()
        {
            var viewModel = new MatchRulesViewModel();

            var getSyncProfileRequest = new GetSyncProfilesRequest();
            // Asking for int.MaxValue results requests every profile in one page, so the list is
            // not cut short by the default page size.
            getSyncProfileRequest.MaxResultCount = int.MaxValue;
            var syncProfiles = await _syncProfilesAppService.GetSyncProfiles(getSyncProfileRequest);
            viewModel.SyncProfiles = syncProfiles.Items;

            return View(viewModel);
        }

        [UnitOfWork(isTransactional: false)]
        public async Task<ActionResult> EditModal(int syncMatchRuleId)
        {
            // The rule has to be loaded first, because its SyncProfileId picks the profile whose
            // DataDirectoryId and MatchObjectType scope the queries below.
            var syncMatchRule = await _syncMatchRulesAppService.GetSyncMatchRuleForEdit(syncMatchRuleId);

            var syncProfile = await _syncProfilesAppService.GetSyncProfileForEdit(syncMatchRule.SyncProfileId, true);

            var model = new MatchRuleEditModel();
            model.MapTo(syncMatchRule);
            // Attributes is the full attribute list of the profile's data directory.
            var attributes = await _attributesAppService.GetAll(new GetAttributesForDirectoryRequest { DirectoryId = syncProfile.DataDirectoryId });
            model.Attributes = attributes.Items;

            // AttributesInMatchObject holds only the directory's attributes that belong to the
            // profile's match object type, so the form gets two separate lists.
            var attributesInMatchObject = await _attributesAppService.GetAll(new GetAttributesForDirectoryAndMatchObjectTypeRequest { DirectoryId = syncProfile.DataDirectoryId, MatchObjectType = syncProfile.MatchObjectType });
            model.AttributesInMatchObject = attributesInMatchObject.Items;

            // Complex functions are fetched for the rule's profile and limited to the
            // OnlyAttributes type.
            var complexFunctions = await _complexFunctionsAppService.GetComplexFunctionsForSyncProfile(new GetComplexFunctionsForSyncProfileRequest { SyncProfileId = syncMatchRule.SyncProfileId, ComplexFunctionTypeId = ComplexFunctionType.OnlyAttributes });
            model.ComplexFunctions = complexFunctions.Items;

            return PartialView("_EditModal", model);
        }

        [UnitOfWork(isTransactional: false)]
        public IActionResult DownLoadTemplate()
        {
            var Content = _syncMatchRulesAppService.MatchRuleCsvExportHeader();
            // Encoding.UTF8.GetBytes writes no byte order mark, so the file holds only the header
            // text the service returned.
            var bytes = Encoding.UTF8.GetBytes(Content);
            return File(bytes, "text/csv", "SyncMatchRulesImportTemplate.csv");
        }

        [UnitOfWork(isTransactional: false)]
        public async Task<IActionResult> DownLoadAsCsv(GetSyncMatchRulesRequest request)
        {
            // The request goes to the service unchanged, so whatever filter it carries decides
            // which rules are exported.
            var Content = await _syncMatchRulesAppService.ExportSyncMatchRulesToCsv(request);
            var bytes = Encoding.UTF8.GetBytes(Content);
            return File(bytes, "text/csv", "SyncMatchRulesList.csv");
        }
    }
}
