/*
 * Builds the pages and modal partials of the sync area's sync-profile screens from application
 * services, and exports the profile list as CSV. Index loads whole lookup lists for the main page.
 * EditModal and ViewModal first load one profile's edit DTO, then use its DirectoryId and
 * InitiatingObject to fetch attributes and scoping expressions. The container modals gather
 * container DTOs and the directory name, then hand both to the model's SetContainersJson.
 */
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Authorization;
using WelbeRia.PowerSyncPro.ComplexFunctions;
using WelbeRia.PowerSyncPro.ComplexFunctions.Dto;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.DirectorySchema;
using WelbeRia.PowerSyncPro.DirectorySchema.Dto;
using WelbeRia.PowerSyncPro.SimpleExpressions;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using WelbeRia.PowerSyncPro.SyncProfileTemplates;
using WelbeRia.PowerSyncPro.SyncProfileTemplates.Dto;
using WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SyncProfiles;
using WelbeRia.PowerSyncPro.Web.Url;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Controllers
{
    /// <summary>
    /// Routes these actions under the "sync" MVC area, so URLs and view lookups resolve inside that
    /// area.
    /// </summary>
    [Area("sync")]
    public class SyncProfilesController : PowerSyncProControllerBase
    {
        /// <summary>
        /// Injected application services, assigned once in the constructor; each action only reads
        /// through them.
        /// </summary>
        private readonly ISyncProfilesAppService _syncProfilesAppService;
        private readonly IDirectoriesAppService _directoriesAppService;
        private readonly ISimpleExpressionsAppService _simpleExpressionsAppService;
        private readonly IObjectTypesAppService _objectTypesAppService;
        private readonly ISyncActionsAppService _syncActionsAppService;
        private readonly ISyncSourceContainerAppService _syncSourceContainerAppService;
        private readonly ISyncTargetContainerAppService _syncTargetContainerAppService;
        private readonly IEnableOptionsAppService _enableOptionsAppService;
        private readonly IAttributeAppService _attributesAppService;
        private readonly IComplexFunctionsAppService _complexFunctionsAppService;
        private readonly ISyncProfileTemplateAppService _syncProfileTemplateAppService;

        /// <summary>
        /// Parameter order differs from field order, which is harmless because dependency injection
        /// matches constructor parameters by type.
        /// </summary>
        public SyncProfilesController(ISyncProfilesAppService syncProfilesAppService, IDirectoriesAppService directoriesAppService, IObjectTypesAppService objectTypesAppService, ISyncActionsAppService syncActionsAppService, ISyncSourceContainerAppService syncSourceContainerAppService, ISyncTargetContainerAppService syncTargetContainerAppService, IEnableOptionsAppService enableOptionsAppService, IAttributeAppService attributesAppService, IComplexFunctionsAppService complexFunctionsAppService, ISyncProfileTemplateAppService syncProfileTemplateAppService, ISimpleExpressionsAppService simpleExpressionsAppService)
        {
            _syncProfilesAppService = syncProfilesAppService;
            _directoriesAppService = directoriesAppService;
            _objectTypesAppService = objectTypesAppService;
            _syncActionsAppService = syncActionsAppService;
            _syncSourceContainerAppService = syncSourceContainerAppService;
            _syncTargetContainerAppService = syncTargetContainerAppService;
            _attributesAppService = attributesAppService;
            _enableOptionsAppService = enableOptionsAppService;
            _complexFunctionsAppService = complexFunctionsAppService;
            _syncProfileTemplateAppService = syncProfileTemplateAppService;
            _simpleExpressionsAppService = simpleExpressionsAppService;
        }
        /// <summary>
        /// ABP's UnitOfWork(false) runs the action in a non-transactional unit of work; every
        /// action here only reads data.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            // Directories and simple expressions use paged requests, so MaxResultCount is set to
            // int.MaxValue to get every row in one page. Templates are loaded twice, from two
            // different services, into SyncProfileTemplates and SyncProfileTemplates2.
            var model = new SyncProfileViewModel
            {
                SyncProfiles = _syncProfilesAppService.GetAll().Items,
                Directories = (await _directoriesAppService.GetAll(new GetDirectoriesRequest{MaxResultCount = int.MaxValue})).Items,
                ObjectTypes = _objectTypesAppService.GetAll().Items,
                SyncActions = _syncActionsAppService.GetAll().Items,
                SyncProfileTemplates = _syncProfilesAppService.GetSyncProfileTemplates().Items,
                AssignExpressions = (await _simpleExpressionsAppService.GetAll(new GetSimpleExpressionsRequest{MaxResultCount = int.MaxValue})).Items,
                SyncProfileTemplates2 = (await _syncProfileTemplateAppService.GetAll()).Items
            };
            return View(model);
        }

        [UnitOfWork(false)]
        public async Task<ActionResult> EditModal(int syncProfileId)
        {

            // The profile must be loaded first because its DirectoryId and InitiatingObject drive
            // the attribute and scoping queries below. If this call throws, no other query runs.
            var syncProfileForEditDto = await _syncProfilesAppService.GetSyncProfileForEdit(syncProfileId, true);
            var viewModel = new EditSyncProfileViewModel();
            viewModel.SyncProfile = syncProfileForEditDto;
            viewModel.SyncActions = _syncActionsAppService.GetAll().Items;
            viewModel.EnableOptions = _enableOptionsAppService.GetAll().Items;
            viewModel.DisableOptions = _enableOptionsAppService.GetDisableOptions().Items;
            // Attributes are limited to the profile's directory and to the object type that starts
            // the sync.
            viewModel.DirectoryAttributes = (await _attributesAppService.GetAll(new GetAttributesForDirectoryRequest {DirectoryId = syncProfileForEditDto.DirectoryId, ObjectType = syncProfileForEditDto.InitiatingObject})).Items;
            viewModel.ScopingFunctions = (await _complexFunctionsAppService.GetScopingExpressionsForDirectory(new GetScopingExpressionsForDirectoryRequest { DirectoryId = syncProfileForEditDto.DirectoryId })).Items;
            viewModel.SourceContainers = (await _syncSourceContainerAppService.GetAll(new GetSyncContainersRequest { SyncProfileId = syncProfileId })).Items;
            // The same service call is made twice with different ComplexFunctionType values.
            // Exclusion conditions land in Complexfunctions and target filters in Filters.
            viewModel.Complexfunctions = (await _complexFunctionsAppService.GetComplexFunctionsForSyncProfile(new GetComplexFunctionsForSyncProfileRequest { SyncProfileId = syncProfileId, ComplexFunctionType = ComplexFunctionType.ExclusionCondition })).Items;
            viewModel.Filters = (await _complexFunctionsAppService.GetComplexFunctionsForSyncProfile(new GetComplexFunctionsForSyncProfileRequest { SyncProfileId = syncProfileId, ComplexFunctionType = ComplexFunctionType.TargetFilter })).Items;
            // Sends the identical request used for DirectoryAttributes, so both members hold the
            // same attribute list.
            viewModel.TargetFilteringExpressions = (await _attributesAppService.GetAll(new GetAttributesForDirectoryRequest { DirectoryId = syncProfileForEditDto.DirectoryId, ObjectType = syncProfileForEditDto.InitiatingObject })).Items;
            return PartialView("_EditModal", viewModel);
        }

        [UnitOfWork(false)]
        public async Task<ActionResult> ViewModal(int syncProfileId)
        {

            // Reuses the edit view model but fills only SyncProfile, DirectoryAttributes,
            // ScopingFunctions and SourceContainers. Every other member keeps its default, so
            // _ViewModal can depend only on these four.
            var syncProfileForEditDto = await _syncProfilesAppService.GetSyncProfileForEdit(syncProfileId, true);
            var viewModel = new EditSyncProfileViewModel();
            viewModel.SyncProfile = syncProfileForEditDto;
            viewModel.DirectoryAttributes = (await _attributesAppService.GetAll(new GetAttributesForDirectoryRequest { DirectoryId = syncProfileForEditDto.DirectoryId, ObjectType = syncProfileForEditDto.InitiatingObject })).Items;
            viewModel.ScopingFunctions = (await _complexFunctionsAppService.GetScopingExpressionsForDirectory(new GetScopingExpressionsForDirectoryRequest { DirectoryId = syncProfileForEditDto.DirectoryId })).Items;
            viewModel.SourceContainers = (await _syncSourceContainerAppService.GetAll(new GetSyncContainersRequest { SyncProfileId = syncProfileId })).Items;
            return PartialView("_ViewModal", viewModel);
        }

        /// <summary>
        /// All ids are optional, so the modal can serve a saved profile, a directory with no
        /// profile yet, or a profile built from a template.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<ActionResult> SourceContainersModal(int? syncProfileId, int? directoryId, int? templateSyncProfileId)
        {
            IReadOnlyList<SyncSourceContainerDto> sourceContainers;
            // The template branch needs both ids. For example, templateSyncProfileId = 5 with
            // directoryId = null falls through to the else branch, and the template is ignored.
            if (templateSyncProfileId.HasValue && directoryId.HasValue)
            {
                var syncSourcesFromSyncTemplate =
                    await _syncSourceContainerAppService.GetAll(templateSyncProfileId.Value, directoryId.Value);
                sourceContainers = syncSourcesFromSyncTemplate.Items;
            }
            else
            {
                // Either id may be null here; the request forwards whichever ids the caller
                // supplied.
                var sourceContainersResult =
                    await _syncSourceContainerAppService.GetAll(new GetSyncContainersRequest
                    {
                        SyncProfileId = syncProfileId,
                        DirectoryId = directoryId
                    });

                sourceContainers = sourceContainersResult.Items;
            }
            // Looks up the source-side directory name from whichever of directoryId and
            // syncProfileId is present.
            var domainName = await _directoriesAppService.GetDirectoryName(new GetDirectoryNameRequest {DirectoryId = directoryId, SyncProfileId = syncProfileId}, DirectoryDirectionType.Source);
            // The name goes through the Unicode helper before it is embedded in the containers
            // JSON.
            var domainNameJson =PowerSyncProUrlHelper.Mvc__GetUnicodeString(domainName);
            var model = new SyncSourceContainersModel
            {
                SyncProfileId = syncProfileId
            };
            // The model builds its JSON from the container list and the converted domain name. The
            // view reads that JSON rather than the raw DTOs.
            model.SetContainersJson(sourceContainers, domainNameJson);
            
            return PartialView("_SyncSourceContainersModal", model);

        }
        [UnitOfWork(false)]
        public async Task<ActionResult> TargetContainersModal(int? syncProfileId, int? directoryId)
        {
            // The profile is loaded only when an id is given, and with false as the second
            // argument, unlike the edit and view modals, which pass true. Without an id this is
            // null, and SetContainersJson receives null.
            var syncProfileForEather =syncProfileId.HasValue? await _syncProfilesAppService.GetSyncProfileForEdit(syncProfileId.Value, false) : null;
            // Same name lookup as the source modal, but for the target side of the profile.
            var domainName = await _directoriesAppService.GetDirectoryName(new GetDirectoryNameRequest { DirectoryId = directoryId, SyncProfileId = syncProfileId }, DirectoryDirectionType.Target);
            var domainNameJson = PowerSyncProUrlHelper.Mvc__GetUnicodeString(domainName);
            // Containers are fetched by the same optional profile and directory ids, with no
            // template branch.
            var containersResult = await _syncTargetContainerAppService.GetAll(new GetSyncContainersRequest
            {
                SyncProfileId = syncProfileId,
                DirectoryId = directoryId
            });

            var containers2 = containersResult.Items;
            var model = new SyncTargetContainersModel
            {
                SyncProfileId = syncProfileId
            };
            // Unlike the source model, the target model's JSON builder also takes the profile DTO,
            // which may be null.
            model.SetContainersJson(containers2, syncProfileForEather, domainNameJson);

            return PartialView("_SyncTargetContainersModal", model);

        }

        /// <summary>
        /// The request is model-bound from the incoming query or form and passed unchanged to the
        /// service, which applies its filters.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> DownLoadAsCsv(GetSyncProfilesRequest request)
        {
            var syncProfilesCsv = await _syncProfilesAppService.GetSyncProfilesAsCsv(request);
            // Encoding.UTF8.GetBytes writes no byte-order mark, so the file starts directly with
            // the CSV text.
            var bytes = Encoding.UTF8.GetBytes(syncProfilesCsv);
            const string contentType = "text/csv";
            const string fileDownloadName = "SyncProfileList.csv";
            // Passing a download name makes ASP.NET Core send the bytes as an attachment named
            // SyncProfileList.csv, with content type text/csv.
            return File(bytes, contentType, fileDownloadName);
        }
    }
}
