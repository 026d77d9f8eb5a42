// Stand-in for the Abp Zero user store: the one user that appsettings.json names under "SignIn".
using Microsoft.Extensions.Configuration;

namespace WelbeRia.PowerSyncPro.Web.Controllers;

public class SignInUser
{
    public long UserId { get; set; } = 1;

    public string UserName { get; set; }

    public string Password { get; set; }

    public static SignInUser FromConfiguration(IConfiguration configuration)
    {
        return configuration.GetSection("SignIn").Get<SignInUser>() ?? new SignInUser();
    }

    public bool Matches(string userName, string password)
    {
        return !string.IsNullOrEmpty(UserName)
               && string.Equals(userName, UserName, StringComparison.OrdinalIgnoreCase)
               && password == Password;
    }
}
