/*
 * Fills the navbar user area by awaiting the current login information and copying the
 * multi-tenancy switch into the view model. The model then formats the login name to display,
 * prefixing it with the tenancy name only when multi-tenancy is on.
 */
using Abp.Configuration.Startup;
using WelbeRia.PowerSyncPro.Sessions;
using WelbeRia.PowerSyncPro.Sessions.Dto;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace WelbeRia.PowerSyncPro.Web.Views.Shared.Components.RightNavbarUserArea
{
    public class RightNavbarUserAreaViewComponent : PowerSyncProViewComponent
    {
        private readonly ISessionAppService _sessionAppService;
        private readonly IMultiTenancyConfig _multiTenancyConfig;

        public RightNavbarUserAreaViewComponent(ISessionAppService sessionAppService, IMultiTenancyConfig multiTenancyConfig)
        {
            _sessionAppService = sessionAppService;
            _multiTenancyConfig = multiTenancyConfig;
        }

        public async Task<IViewComponentResult> InvokeAsync()
        {
            var model = new RightNavbarUserAreaViewModel
            {
                LoginInformations = await _sessionAppService.GetCurrentLoginInformations()
            };

            model.IsMultiTenancyEnabled = _multiTenancyConfig.IsEnabled;

            return View(model);
        }
    }
    
    public class RightNavbarUserAreaViewModel
    {
        public GetCurrentLoginInformationsOutput LoginInformations { get; set; }

        public bool IsMultiTenancyEnabled { get; set; }

        /// <summary>
        /// LoginInformations is dereferenced without a check, so it must be set before this is
        /// called. With no user, AppConsts.DefaultUserLogin is used in place of a user name.
        /// </summary>
        public string GetShownLoginName()
        {
            var userName = LoginInformations.User != null
                ? LoginInformations.User.UserName
                : AppConsts.DefaultUserLogin;

            // A null name returns "" with no tenant prefix.
            if (!IsMultiTenancyEnabled || userName == null)
            {
                return userName ?? "";
            }

            if (LoginInformations.Tenant == null)
            {
                // A session without a tenant shows as ".\admin" for user admin.
                return ".\\" + userName;
            }

            // Tenant acme and user admin give "acme\admin".
            return LoginInformations.Tenant.TenancyName + "\\" + userName;
        }
    }
}
