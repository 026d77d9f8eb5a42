/*
 * Serves the pages for complex expression templates: one full page that lists directory types and
 * base functions, and two partial views that each load one template by its Guid. The injected app
 * services do all data access, and the controller only fills view models. FunctionEditor and
 * ViewModal fill the same EditComplexExpressionTemplateViewModel in the same way and differ only
 * in which partial view renders it. Any change to how that model is loaded must therefore be made
 * in both.
 */
using System;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.ComplexFunctions;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.DirectoryConfig;
using WelbeRia.PowerSyncPro.SyncProfileTemplates;
using WelbeRia.PowerSyncPro.SyncProfileTemplates.Dto;
using WelbeRia.PowerSyncPro.Web.Models.ComplexExpressionTemplates;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Controllers
{
    public class ComplexExpressionTemplatesController : PowerSyncProControllerBase
    {
        private readonly IDirectoryTypesAppService _directoryTypesAppService;
        private readonly IComplexFunctionsAppService _complexFunctionsAppService;
        private readonly IComplexExpressionTemplateAppService _complexExpressionTemplateAppService;

        public ComplexExpressionTemplatesController(IDirectoryTypesAppService directoryTypesAppService, IComplexFunctionsAppService complexFunctionsAppService, IComplexExpressionTemplateAppService complexExpressionTemplateAppService)
        {
            _directoryTypesAppService = directoryTypesAppService;
            _complexFunctionsAppService = complexFunctionsAppService;
            _complexExpressionTemplateAppService = complexExpressionTemplateAppService;
        }

        protected override bool CanShowWithNoTenant => true;

        /// <summary>
        /// Runs inside an ABP unit of work with transactions turned off.
        /// </summary>
        [UnitOfWork(false)]
        public IActionResult Index()
        {

            var viewModel = new ComplexExpressionTemplateViewModel();
            viewModel.DirectoryTypes = _directoryTypesAppService.GetAll();
            // The base functions call returns a result wrapper, so .Items takes out the list
            // itself; the directory types call above is assigned directly.
            viewModel.BaseFunctions = _complexFunctionsAppService.GetAll().Items;


            return View(viewModel);
        }

        [UnitOfWork(false)]
        public async Task<IActionResult> FunctionEditor(Guid functionId)
        {
            EditComplexExpressionTemplateViewModel viewModel = new EditComplexExpressionTemplateViewModel();
            // Id gets whatever GetExpressionCode returns for this function, not functionId itself;
            // the two awaited service calls run one after the other.
            viewModel.Id = await _complexExpressionTemplateAppService.GetExpressionCode(new Abp.Application.Services.Dto.EntityDto<Guid>() { Id = functionId });
            viewModel.FunctionDto = await _complexExpressionTemplateAppService.Get(functionId);
            return PartialView("_FunctionEditorModal", viewModel);
        }

        [UnitOfWork(false)]
        public async Task<IActionResult> ViewModal(Guid functionId)
        {
            EditComplexExpressionTemplateViewModel viewModel = new EditComplexExpressionTemplateViewModel();
            viewModel.Id = await _complexExpressionTemplateAppService.GetExpressionCode(new Abp.Application.Services.Dto.EntityDto<Guid>() { Id = functionId });
            viewModel.FunctionDto = await _complexExpressionTemplateAppService.Get(functionId);
            return PartialView("_ViewModal", viewModel);
        }
    }
}
