// Stand-in for ProxyService of the ASP.NET proxy package (not served by any registry): holds the
// shared options and the client, and forwards a request to a destination through
// Yarp.ReverseProxy's IHttpForwarder.
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Yarp.ReverseProxy.Forwarder;

namespace Microsoft.AspNetCore.Proxy;

public class ProxyService
{
    private readonly IHttpForwarder _forwarder;
    private readonly HttpTransformer _transformer;

    public ProxyService(IOptions<SharedProxyOptions> options, ILoggerFactory loggerFactory)
    {
        Options = options.Value;
        Client = new HttpMessageInvoker(
            Options.MessageHandler ?? new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false },
            disposeHandler: false);
        // The host registers no forwarder of its own, so one is built here on the host's logging.
        _forwarder = new ServiceCollection()
            .AddSingleton(loggerFactory)
            .AddLogging()
            .AddHttpForwarder()
            .BuildServiceProvider()
            .GetRequiredService<IHttpForwarder>();
        _transformer = new PrepareRequestTransformer(Options);
    }

    public SharedProxyOptions Options { get; }

    public HttpMessageInvoker Client { get; }

    /// <summary>
    /// Sends the request to <paramref name="destinationPrefix"/> followed by the request's path
    /// (within its branch) and query, and copies the answer back to the caller.
    /// </summary>
    public async Task ProxyRequest(HttpContext context, string destinationPrefix)
    {
        var error = await _forwarder.SendAsync(context, destinationPrefix, Client, ForwarderRequestConfig.Empty, _transformer);
        if (error != ForwarderError.None)
        {
            var exception = context.Features.Get<IForwarderErrorFeature>()?.Exception;
            context.RequestServices.GetService<ILoggerFactory>()?.CreateLogger<ProxyService>()
                .LogError(exception, "Proxy to {Destination} failed: {Error}", destinationPrefix, error);
        }
    }

    private sealed class PrepareRequestTransformer(SharedProxyOptions options) : HttpTransformer
    {
        public override async ValueTask TransformRequestAsync(HttpContext httpContext, HttpRequestMessage proxyRequest, string destinationPrefix, CancellationToken cancellationToken)
        {
            await base.TransformRequestAsync(httpContext, proxyRequest, destinationPrefix, cancellationToken);
            if (options.PrepareRequest != null)
            {
                await options.PrepareRequest(httpContext.Request, proxyRequest);
            }
        }
    }
}
