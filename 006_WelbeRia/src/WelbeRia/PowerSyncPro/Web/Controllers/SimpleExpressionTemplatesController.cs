/*
 * Serves the template management page and two modal fragments for one template. Each action
 * gathers the rewrite functions and simple expressions from their app services into a view model.
 * The modal actions also load one template by its Guid. The three services are injected once and
 * only read afterwards.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.SyncProfileTemplates;
using WelbeRia.PowerSyncPro.SyncProfileTemplates.Dto;
using WelbeRia.PowerSyncPro.Web.Models.SimpleExpressionTemplates;
using WelbeRia.PowerSyncPro.SimpleExpressions;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Controllers
{
    public class SimpleExpressionTemplatesController : PowerSyncProControllerBase
    {
        private readonly ISimpleExpressionTemplateAppService _simpleExpressionTemplateAppService;
        private readonly ISimpleExpressionsAppService _simpleExpressionsAppService;
        private readonly IRewriteFunctionsAppService _rewriteFunctionsAppService;

        public SimpleExpressionTemplatesController(
            ISimpleExpressionTemplateAppService simpleExpressionTemplateAppService, 
            IRewriteFunctionsAppService rewriteFunctionsAppService, 
            ISimpleExpressionsAppService simpleExpressionsAppService)
        {
            _simpleExpressionTemplateAppService = simpleExpressionTemplateAppService;
            _rewriteFunctionsAppService = rewriteFunctionsAppService;
            _simpleExpressionsAppService = simpleExpressionsAppService;
        }

        /// <summary>
        /// Returns true for the base-class switch; what that allows is decided in
        /// PowerSyncProControllerBase.
        /// </summary>
        protected override bool CanShowWithNoTenant => true;

        /// <summary>
        /// ABP's UnitOfWork attribute with false keeps the unit of work but runs it without a
        /// database transaction, since these actions only read.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> Index()
        {
            var viewModel = new SimpleExpressionTemplateViewModel
            {
                RewriteFunctions = (await _rewriteFunctionsAppService.GetAll()).Items,
                SimpleExpressions = _simpleExpressionsAppService.GetAll().Result.Items
            };
            return View(viewModel);
        }

        [UnitOfWork(false)]
        public async Task<ActionResult> EditModal(Guid simpleExpressionId)
        {
            // MVC binds simpleExpressionId from the request by parameter name; the template
            // fetched here is the one shown in the edit form.
            var simpleExpressionTemplateDto = await _simpleExpressionTemplateAppService.Get(simpleExpressionId);
            var viewModel = new EditSimpleExpressionTemplateViewModel()
            {
                SimpleExpressions = _simpleExpressionsAppService.GetAll().Result.Items,                
                RewriteFunctions = (await _rewriteFunctionsAppService.GetAll()).Items,
                SimpleExpressionTemplate = simpleExpressionTemplateDto
            };

            return PartialView("_EditModal", viewModel);
        }

        [UnitOfWork(false)]
        public async Task<ActionResult> ViewModal(Guid simpleExpressionId)
        {
            var simpleExpressionTemplateDto = await _simpleExpressionTemplateAppService.Get(simpleExpressionId);
            // Builds the same view model type and lists as EditModal, so both modals can share
            // field names; only the partial view differs.
            var viewModel = new EditSimpleExpressionTemplateViewModel()
            {
                SimpleExpressions = _simpleExpressionsAppService.GetAll().Result.Items,                
                RewriteFunctions = (await _rewriteFunctionsAppService.GetAll()).Items,
                SimpleExpressionTemplate = simpleExpressionTemplateDto
            };

            // The "_ViewModal" partial renders the template for display rather than editing.
            return PartialView("_ViewModal", viewModel);
        }
    }
}
