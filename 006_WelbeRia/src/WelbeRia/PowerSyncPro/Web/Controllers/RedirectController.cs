/*
 * Serves the Redirect view to anonymous users, without antiforgery validation, and also when no
 * tenant is set.
 */
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Abp.Authorization;
using Microsoft.AspNetCore.Authorization;
using System;

namespace WelbeRia.PowerSyncPro.Web.Controllers
{
    [IgnoreAntiforgeryToken]
    [AbpAllowAnonymous]
    [AllowAnonymous]
    public class RedirectController : PowerSyncProControllerBase
    {
        protected override bool CanShowWithNoTenant { get; } = true;
        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Replaces the inherited action-filter hook with one that completes at once and never
        /// calls next, so nothing from the base implementation runs here.
        /// </summary>
        public override Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            return Task.CompletedTask;
        }
    }
}
