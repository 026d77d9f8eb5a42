// Stand-in for the Abp Zero account pages (users, roles and login are not served): it signs in the one
// user that appsettings.json names under "SignIn" with the application cookie, so that the pages run.
using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.Web.Models.Account;

namespace WelbeRia.PowerSyncPro.Web.Controllers;

public class AccountController : PowerSyncProControllerBase
{
    private readonly IConfiguration _configuration;
    private readonly IAntiforgery _antiforgery;

    public AccountController(IConfiguration configuration, IAntiforgery antiforgery)
    {
        _configuration = configuration;
        _antiforgery = antiforgery;
    }

    protected override bool CanShowWithNoTenant => true;

    [HttpGet]
    public IActionResult Login(string returnUrl = "")
    {
        return LoginPage(returnUrl, null);
    }

    [HttpPost]
    public async Task<IActionResult> Login(LoginViewModel model, string returnUrl = "")
    {
        var user = SignInUser.FromConfiguration(_configuration);
        if (!ModelState.IsValid || !user.Matches(model.UsernameOrEmailAddress, model.Password))
        {
            return LoginPage(returnUrl, L("InvalidUserNameOrPassword"));
        }

        var identity = new ClaimsIdentity(IdentityConstants.ApplicationScheme);
        identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.UserId.ToString()));
        identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
        await HttpContext.SignInAsync(IdentityConstants.ApplicationScheme, new ClaimsPrincipal(identity),
            new AuthenticationProperties { IsPersistent = model.RememberMe });

        return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : Url.Content("~/"));
    }

    public async Task<IActionResult> Logout()
    {
        await HttpContext.SignOutAsync(IdentityConstants.ApplicationScheme);
        return RedirectToAction(nameof(Login));
    }

    private ContentResult LoginPage(string returnUrl, string error)
    {
        var token = _antiforgery.GetAndStoreTokens(HttpContext);
        string E(string text) => WebUtility.HtmlEncode(text ?? "");
        var html = $@"<!DOCTYPE html>
<html><head><meta charset=""utf-8""><title>{E(L("LogIn"))}</title></head>
<body>
<h1>{E(L("LogIn"))}</h1>
<form method=""post"" action=""{E(Url.Action(nameof(Login)))}"">
<input type=""hidden"" name=""{E(token.FormFieldName)}"" value=""{E(token.RequestToken)}"">
<input type=""hidden"" name=""returnUrl"" value=""{E(returnUrl)}"">
<p>{(error == null ? "" : E(error))}</p>
<p><label>{E(L("Username"))} <input name=""UsernameOrEmailAddress"" required></label></p>
<p><label>{E(L("Password"))} <input name=""Password"" type=""password"" required></label></p>
<p><button type=""submit"">{E(L("LogIn"))}</button></p>
</form>
</body></html>";
        return Content(html, "text/html; charset=utf-8");
    }
}
