// Stand-in for the UseProxy extension of the ASP.NET proxy package (not served by any registry):
// ends the branch with a middleware that forwards every request to the given base address.
using Microsoft.AspNetCore.Proxy;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Builder;

public static class ProxyExtensions
{
    /// <summary>
    /// Forwards each request of this branch to <paramref name="baseUri"/> plus the path left after
    /// the branch's prefix, with the query string.
    /// </summary>
    public static IApplicationBuilder UseProxy(this IApplicationBuilder app, Uri baseUri)
    {
        ArgumentNullException.ThrowIfNull(app);
        ArgumentNullException.ThrowIfNull(baseUri);

        var proxyService = app.ApplicationServices.GetRequiredService<ProxyService>();
        var destinationPrefix = baseUri.GetLeftPart(UriPartial.Path);
        app.Run(context => proxyService.ProxyRequest(context, destinationPrefix));
        return app;
    }
}
