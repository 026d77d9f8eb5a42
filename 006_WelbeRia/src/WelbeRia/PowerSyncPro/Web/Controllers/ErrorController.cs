/*
 * Renders the shared Error view when the ASP.NET Core exception handler re-executes a failed
 * request here, turning the caught exception into ABP error info for the view.
 */
using System;
using Abp.AspNetCore.Mvc.Controllers;
using Abp.Web.Models;
using Abp.Web.Mvc.Models;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Controllers
{
    public class ErrorController : AbpController
    {
        private readonly IErrorInfoBuilder _errorInfoBuilder;

        public ErrorController(IErrorInfoBuilder errorInfoBuilder)
        {
            _errorInfoBuilder = errorInfoBuilder;
        }

        public ActionResult Index()
        {
            IExceptionHandlerFeature? errorFeature = HttpContext.Features.Get<IExceptionHandlerFeature>();
            // On a direct request the feature is absent, so a generic exception is used instead
            // and the view still gets a model.
            Exception exception = errorFeature?.Error ?? new Exception("Unhandled exception!");

            return View(
                "Error",
                new ErrorViewModel(
                    _errorInfoBuilder.BuildForException(exception),
                    exception
                )
            );
        }
    }
}
