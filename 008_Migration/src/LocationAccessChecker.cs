using System.Net.Http;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Extensions.Http;

namespace Migration;

/// <summary>
/// Checks if a given location can be accessed.
/// </summary>
[HostedService]
internal class LocationAccessChecker : IPageFetcher
{
    private readonly HttpClient _httpClient;

    public LocationAccessChecker()
    {
        _httpClient = new HttpClient();
    }

    private static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Checks if a specified location can be accessed. This is done by making a GET request to the location, retrying on transient errors.
    /// </summary>
    /// <param name="url">The URL we make a GET request to check accessibility.</param>
    /// <param name="logger">Send log output to this if provided.</param>
    public async Task<bool> IsAccessibleAsync(string url, ILoggingContext? logger, CancellationToken cancellationToken = default)
    {
        try
        {
            var policy = HttpPolicyExtensions
                .HandleTransientHttpError()
                .WaitAndRetryAsync(3, retryAttempt => ConnectionTimeout);

#pragma warning disable CS8603
            var response = await policy.ExecuteAsync(() => _httpClient.GetAsync(url, cancellationToken));
#pragma warning restore CS8603

            return true;
        }
        catch (Exception e)
        {
            logger?.LogError(e, "Could not access required location: {url}", url);
            return false;
        }
    }

    Task<bool> IPageFetcher.FetchPageAsync(string url, ILoggingContext? logger, CancellationToken cancellationToken)
        => IsAccessibleAsync(url, logger, cancellationToken);
}
