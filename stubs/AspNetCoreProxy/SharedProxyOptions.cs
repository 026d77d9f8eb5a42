// Stand-in for SharedProxyOptions of the ASP.NET proxy package (not served by any registry):
// the options every proxied branch shares.
using Microsoft.AspNetCore.Http;

namespace Microsoft.AspNetCore.Proxy;

public class SharedProxyOptions
{
    /// <summary>Handler the forwarded requests are sent through; a default handler when null.</summary>
    public HttpMessageHandler MessageHandler { get; set; }

    /// <summary>Called with the incoming request and the outgoing message before it is sent.</summary>
    public Func<HttpRequest, HttpRequestMessage, Task> PrepareRequest { get; set; }
}
