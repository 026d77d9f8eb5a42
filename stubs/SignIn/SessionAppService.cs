// Stand-in for the Abp Zero session service: the signed-in user is the one that "SignIn" names.
using Abp.Application.Services;
using Microsoft.Extensions.Configuration;
using WelbeRia.PowerSyncPro.Sessions;
using WelbeRia.PowerSyncPro.Sessions.Dto;
using WelbeRia.PowerSyncPro.Web.Controllers;

namespace WelbeRia.PowerSyncPro.Web.Sessions;

public class SessionAppService : ApplicationService, ISessionAppService
{
    private readonly IConfiguration _configuration;

    public SessionAppService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public Task<GetCurrentLoginInformationsOutput> GetCurrentLoginInformations()
    {
        var output = new GetCurrentLoginInformationsOutput();
        var user = SignInUser.FromConfiguration(_configuration);
        if (AbpSession.UserId == user.UserId)
        {
            output.User = new UserLoginInfoDto { UserName = user.UserName };
        }

        return Task.FromResult(output);
    }
}
