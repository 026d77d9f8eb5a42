using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;

namespace WelbeRia.PowerSyncPro.Web.Startup;

public static class JwtTokenMiddleware
{
    /// <summary>A request that the cookie did not sign in is tried with the given scheme, when that scheme is configured.</summary>
    public static IApplicationBuilder UseJwtTokenMiddleware(this IApplicationBuilder app, string schema)
    {
        return app.Use(async (context, next) =>
        {
            if (context.User.Identity?.IsAuthenticated != true)
            {
                var schemes = context.RequestServices.GetService(typeof(IAuthenticationSchemeProvider)) as IAuthenticationSchemeProvider;
                if (schemes != null && await schemes.GetSchemeAsync(schema) != null)
                {
                    var result = await context.AuthenticateAsync(schema);
                    if (result.Succeeded && result.Principal != null)
                    {
                        context.User = result.Principal;
                    }
                }
            }

            await next();
        });
    }
}
