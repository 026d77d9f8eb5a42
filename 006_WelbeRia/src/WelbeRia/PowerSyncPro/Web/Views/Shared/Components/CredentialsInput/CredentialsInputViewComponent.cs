/*
 * Builds a CredentialsViewModel from the caller's arguments and renders the component's default
 * view with it. Any username or password label or placeholder left null is replaced by the result
 * of L called with a fixed key. The prefix, the username value and the flags are copied across
 * unchanged.
 */
using WelbeRia.PowerSyncPro.Web.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace WelbeRia.PowerSyncPro.Web.Views.Shared.Components.CredentialsInput;

public class CredentialsInputViewComponent : PowerSyncProViewComponent
{
    /// <summary>
    /// Only prefix and isViewOnly are required, so a caller passing just those two gets enabled
    /// inputs, no username value and no earlier-password flag.
    /// </summary>
    public IViewComponentResult Invoke(
        string prefix,
        bool isViewOnly,
        bool wasPasswordPreviouslySet = false,
        bool isDisabled = false,
        string usernameLabel = null,
        string usernamePlaceholder = null,
        string passwordLabel = null,
        string passwordPlaceholder = null,
        string usernameValue = null
    )
    {
        var model = new CredentialsViewModel
        {
            Prefix = prefix,
            IsViewOnly = isViewOnly,
            IsDisabled = isDisabled,
            UsernameLabel = usernameLabel ?? L("Username"),
            PasswordLabel = passwordLabel ?? L("Password"),
            UsernamePlaceholder = usernamePlaceholder ?? L("UsernamePlaceholder"),
            PasswordPlaceholder = passwordPlaceholder ?? L("PasswordPlaceholder"),
            UsernameValue = usernameValue,
            WasPasswordPreviouslySet = wasPasswordPreviouslySet,
        };

        return View(model);
    }
}
