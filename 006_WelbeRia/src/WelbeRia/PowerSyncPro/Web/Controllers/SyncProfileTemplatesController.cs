/*
 * Serves the sync profile template screens: a full index page and two partial views, "_EditModal"
 * and "_ViewModal", for dialogs. Each action pulls lookup lists from the injected application
 * services and packs them into a view model. EditModal and ViewModal first load one template by
 * id. They then use its source and destination directory type ids to fetch attributes and complex
 * expression templates, so that load must come before the later requests. Simple expression
 * templates are fetched in every action and reduced to id/name pairs, with the template's Output
 * used as the name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.ComplexFunctions;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.DirectorySchema;
using WelbeRia.PowerSyncPro.DirectorySchema.Dto;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;
using WelbeRia.PowerSyncPro.SyncProfileTemplates;
using WelbeRia.PowerSyncPro.SyncProfileTemplates.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles;
using WelbeRia.PowerSyncPro.Web.Models.SyncProfileTemplates;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Controllers
{
    public class SyncProfileTemplatesController : PowerSyncProControllerBase
    {
        /// <summary>
        /// Each service is assigned once in the constructor and only read afterwards, so the
        /// controller keeps no per-request state of its own.
        /// </summary>
        private readonly ISyncProfilesAppService _syncProfilesAppService;
        private readonly IDirectoryTypesAppService _directoryTypesAppService;
        private readonly IObjectTypesAppService _objectTypesAppService;
        private readonly ISyncActionsAppService _syncActionsAppService;
        private readonly IEnableOptionsAppService _enableOptionsAppService;
        private readonly ISyncProfileTemplateAppService _syncProfileTemplateAppService;
        private readonly IAttributeAppService _attributeAppService;
        private readonly ISimpleExpressionTemplateAppService _simpleExpressionTemplateAppService;
        private readonly IComplexExpressionTemplateAppService _complexExpressionTemplateAppService;

        /// <summary>
        /// Parameter order differs from the assignment order below; note that directoriesAppService
        /// is stored in _directoryTypesAppService.
        /// </summary>
        public SyncProfileTemplatesController(
            IDirectoryTypesAppService directoriesAppService,
            IObjectTypesAppService objectTypesAppService,
            ISyncActionsAppService syncActionsAppService,
            ISyncProfilesAppService syncProfilesAppService,
            IEnableOptionsAppService enableOptionsAppService,
            ISyncProfileTemplateAppService syncProfileTemplateAppService,
            IAttributeAppService attributeAppService, 
            ISimpleExpressionTemplateAppService simpleExpressionTemplateAppService,
            IComplexExpressionTemplateAppService complexExpressionTemplateAppService
            )
        {
            _objectTypesAppService = objectTypesAppService;
            _directoryTypesAppService = directoriesAppService;
            _syncActionsAppService = syncActionsAppService;
            _syncProfilesAppService = syncProfilesAppService;
            _enableOptionsAppService = enableOptionsAppService;
            _syncProfileTemplateAppService = syncProfileTemplateAppService;
            _attributeAppService = attributeAppService;
            _simpleExpressionTemplateAppService = simpleExpressionTemplateAppService;
            _complexExpressionTemplateAppService = complexExpressionTemplateAppService;
        }

        /// <summary>
        /// Overrides the base controller's flag with true, so these pages are marked as viewable
        /// when no tenant is set.
        /// </summary>
        protected override bool CanShowWithNoTenant => true;

        /// <summary>
        /// ABP's UnitOfWork(false) makes the action's unit of work non-transactional; the action
        /// only reads data.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            // MaxResultCount = int.MaxValue asks for every template in a single page, so the whole
            // set is loaded with no paging.
            var simpleExpressionTemplates = await _simpleExpressionTemplateAppService.GetAll(
                new GetSimpleExpressionTemplatesRequest
                {
                    MaxResultCount = int.MaxValue
                });

            // The other lookups are synchronous GetAll calls. Directories takes the result of
            // GetAll() directly, while the others read its Items.
            var model = new SyncProfileTemplatesViewModel
            {
                ObjectTypes = _objectTypesAppService.GetAll().Items,
                SyncActions = _syncActionsAppService.GetAll().Items,
                SyncProfiles = _syncProfilesAppService.GetAll().Items,
                Directories = _directoryTypesAppService.GetAll(),
                SimpleExpressionTemplates = simpleExpressionTemplates.Items.Select(x=> new SimpleExpressionDto
                {
                    Id = x.Id,
                    Name = x.Output
                }).ToList()
            };
            // Renders the default view for this action with the assembled model.
            return View(model);
        }

        [UnitOfWork(false)]
        public async Task<ActionResult> EditModal(Guid syncProfileId)
        {
            // Same request and projection as in Index: the Id is kept and Output becomes Name. The
            // other template fields are dropped before reaching the view.
            var simpleExpressionTemplates = (await _simpleExpressionTemplateAppService.GetAll(
                new GetSimpleExpressionTemplatesRequest
                {
                    MaxResultCount = int.MaxValue
                })).Items.Select(x => new SimpleExpressionDto
                {
                    Id = x.Id,
                    Name = x.Output
                }).ToList();
            // Must run before the attribute and complex template requests, because each of them
            // reads DestinationDirectoryTypeId or SourceDirectoryTypeId from this result.
            var syncProfileTemplateDto = await _syncProfileTemplateAppService.Get(syncProfileId);

            // Uses the destination directory type; the result ends up in the model's
            // DirectoryAttributes, not in a property named for the destination.
            var directoryAttributes = await _attributeAppService.GetAttributesForDirectoryType(
                new GetAttributesForDirectoryTypeRequest()
                {
                    DirectoryTypeId = syncProfileTemplateDto.DestinationDirectoryTypeId
                }
            );

            // Source attributes are requested without IncludeDeletionTypes here, unlike in
            // ViewModal, so the two modals can receive different source attribute lists.
            var sourceDirectoryAttributes = await _attributeAppService.GetAttributesForDirectoryType(
                new GetAttributesForDirectoryTypeRequest
                {
                    DirectoryTypeId = syncProfileTemplateDto.SourceDirectoryTypeId
                }
            );
            
                // Get the complex expression templates for the source directory type
            var directorySourceComplexExpressionTemplates = await _complexExpressionTemplateAppService.GetAll(
                    new GetComplexExpressionTemplatesForTypeRequest()
                    {
                        DestinationDirectoryTypeId = syncProfileTemplateDto.DestinationDirectoryTypeId,
                        DirectoryTypeId = syncProfileTemplateDto.SourceDirectoryTypeId,
                        ComplexFunctionType = ComplexFunctionType.DirectoryComplexFunction
                    }
            );
                
            // Get the complex expression templates for the destination directory type
            var directoryDestinationComplexExpressionTemplates = await _complexExpressionTemplateAppService.GetAll(
                new GetComplexExpressionTemplatesForTypeRequest()
                {
                    DestinationDirectoryTypeId = syncProfileTemplateDto.DestinationDirectoryTypeId,
                    DirectoryTypeId = syncProfileTemplateDto.SourceDirectoryTypeId,
                    ComplexFunctionType = ComplexFunctionType.DirectoryToAD
                }
            );
            
            // Both complex template lists come from requests with the same source and destination
            // ids. Only ComplexFunctionType differs: DirectoryComplexFunction for the source list
            // and DirectoryToAD for the destination list. EnableOptions and EnableOptionsAction
            // are filled by two separate calls to the same GetAll.
            var model = new EditSyncProfileTemplateViewModel
            {
                SyncActions = _syncActionsAppService.GetAll().Items,
                SyncProfiles = _syncProfilesAppService.GetAll().Items,
                EnableOptions = _enableOptionsAppService.GetAll().Items,
                EnableOptionsAction = _enableOptionsAppService.GetAll().Items,
                ObjectTypes = _objectTypesAppService.GetAll().Items,
                Directories = _directoryTypesAppService.GetAll(),
                SyncProfileTemplate = syncProfileTemplateDto,
                DirectoryAttributes = directoryAttributes.Items,
                SourceDirectoryAttributes = sourceDirectoryAttributes.Items,
                DirectorySourceComplexExpressionTemplates = directorySourceComplexExpressionTemplates.Items,
                DirectoryDestinationComplexExpressionTemplates = directoryDestinationComplexExpressionTemplates.Items,
                SimpleExpressionTemplates = simpleExpressionTemplates
            };
        
            // Returns a partial view without the layout, for loading into a modal dialog.
            return PartialView("_EditModal", model);
        }
        
        /// <summary>
        /// Builds the same EditSyncProfileTemplateViewModel as EditModal with the same call order.
        /// There are two differences: the source attributes also include deletion types, and the
        /// "_ViewModal" partial is rendered.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<ActionResult> ViewModal(Guid syncProfileId)
        {
            // Loads all simple expression templates with no paging and maps each one to an id plus
            // its Output as the name.
            var simpleExpressionTemplates = (await _simpleExpressionTemplateAppService.GetAll(
                new GetSimpleExpressionTemplatesRequest
                {
                    MaxResultCount = int.MaxValue
                })).Items.Select(x => new SimpleExpressionDto
                {
                    Id = x.Id,
                    Name = x.Output
                }).ToList();
                
            // Loaded before the requests below, which all depend on its directory type ids.
            var syncProfileTemplateDto = await _syncProfileTemplateAppService.Get(syncProfileId);

            // Destination attributes, stored later in DirectoryAttributes; deletion types are not
            // requested here.
            var directoryAttributes = await _attributeAppService.GetAttributesForDirectoryType(
                new GetAttributesForDirectoryTypeRequest()
                {
                    DirectoryTypeId = syncProfileTemplateDto.DestinationDirectoryTypeId
                }
            );

            // IncludeDeletionTypes = true is set only in this action. With it, the read-only view
            // can show source attributes that the edit modal's list may omit.
            var sourceDirectoryAttributes = await _attributeAppService.GetAttributesForDirectoryType(
                new GetAttributesForDirectoryTypeRequest
                {
                    DirectoryTypeId = syncProfileTemplateDto.SourceDirectoryTypeId,
                    IncludeDeletionTypes = true
                }
            );
            
            // Get the complex expression templates for the source directory type
            var directorySourceComplexExpressionTemplates = await _complexExpressionTemplateAppService.GetAll(
                new GetComplexExpressionTemplatesForTypeRequest()
                {
                    DestinationDirectoryTypeId = syncProfileTemplateDto.DestinationDirectoryTypeId,
                    DirectoryTypeId = syncProfileTemplateDto.SourceDirectoryTypeId,
                    ComplexFunctionType = ComplexFunctionType.DirectoryComplexFunction
                }
            );
            
            // Get the complex expression templates for the destination directory type
            var directoryDestinationComplexExpressionTemplates = await _complexExpressionTemplateAppService.GetAll(
                new GetComplexExpressionTemplatesForTypeRequest()
                {
                    DestinationDirectoryTypeId = syncProfileTemplateDto.DestinationDirectoryTypeId,
                    DirectoryTypeId = syncProfileTemplateDto.SourceDirectoryTypeId,
                    ComplexFunctionType = ComplexFunctionType.DirectoryToAD
                }
            );

            
            // The same property set as EditModal. The enable options lookup is again called twice,
            // and the two complex template lists again differ only by ComplexFunctionType.
            var model = new EditSyncProfileTemplateViewModel
            {
                SyncActions = _syncActionsAppService.GetAll().Items,
                SyncProfiles = _syncProfilesAppService.GetAll().Items,
                EnableOptions = _enableOptionsAppService.GetAll().Items,
                EnableOptionsAction = _enableOptionsAppService.GetAll().Items,
                ObjectTypes = _objectTypesAppService.GetAll().Items,
                Directories = _directoryTypesAppService.GetAll(),
                SyncProfileTemplate = syncProfileTemplateDto,
                DirectoryAttributes = directoryAttributes.Items,
                SourceDirectoryAttributes = sourceDirectoryAttributes.Items,
                DirectorySourceComplexExpressionTemplates = directorySourceComplexExpressionTemplates.Items,
                DirectoryDestinationComplexExpressionTemplates = directoryDestinationComplexExpressionTemplates.Items,
                SimpleExpressionTemplates = simpleExpressionTemplates
            };
        
            // Renders the read-only partial; the model type is shared with the edit dialog, so a
            // change to EditSyncProfileTemplateViewModel affects both views.
            return PartialView("_ViewModal", model);
        }
    }
}
