/*
 * Serves the licences page: when the session has no tenant, the view model gets the active tenants
 * fetched in one page; a tenant user gets the model with no tenant list filled in.
 */
using System.Threading.Tasks;
using Abp.Domain.Uow;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.MultiTenancy;
using WelbeRia.PowerSyncPro.MultiTenancy.Dto;
using WelbeRia.PowerSyncPro.Web.Models.Licensing;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Controllers
{
    public class LicencesController : PowerSyncProControllerBase
    {
        private readonly ITenantAppService _tenantAppService;

        public LicencesController(ITenantAppService tenantAppService)
        {
            _tenantAppService = tenantAppService;
        }

        /// <summary>
        /// True so the page can open without a tenant; IndexAsync handles that case by listing
        /// tenants.
        /// </summary>
        protected override bool CanShowWithNoTenant { get; } = true;

        /// <summary>
        /// ABP's UnitOfWork(false) makes the unit of work non-transactional, which suits this
        /// action since it only reads.
        /// </summary>
        [UnitOfWork(false)]
        public async Task<IActionResult> IndexAsync()
        {
            var viewModel = new LicencesViewModel();

            if (!AbpSession.TenantId.HasValue)
            {
                // A MaxResultCount of int.MaxValue asks for all matching tenants in a single page,
                // so no paging is done.
                viewModel.Tenants = (await _tenantAppService.GetAllAsync(new PagedTenantResultRequestDto
                {
                    IsActive = true,
                    MaxResultCount = int.MaxValue
                })).Items;
            }
            return View(viewModel);
        }
    }
}
