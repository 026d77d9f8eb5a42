/*
 * Builds a list of service endpoints from two sources: names from the list provider and the
 * configured display name. Only entries that the path filter accepts are kept, and each is marked
 * available. The finished list is wrapped in a ConnectionPointQueue and cached in
 * ServiceConnections. ConnectionsChanged is then raised, and the same queue is returned to the
 * caller.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;

namespace ServiceDiscovery;

/// <summary>
/// Available starts false, but both places in DiscoverConnections that create an endpoint set it to
/// true.
/// </summary>
public class ServiceEndpoint
{
    public Uri Uri { get; set; }
    public bool Available { get; set; } = false;
}

public class ServiceConnectionDiscovery(
        ILoggerFactory logFactory,
        IListProvider provider,
        IDisplayable options,
        IPathFilter validator) : IServiceConnectionDiscovery
{
    private readonly ILogger _logger = logFactory.CreateLogger("Service Connection Context");
    private readonly IListProvider _provider = provider;
    private readonly IDisplayable _options = options;
    private readonly IPathFilter _serviceConnectionValidator = validator;

    public event EventHandler ConnectionsChanged;
    public ConnectionPointQueue ServiceConnections { get; private set; }

    public ConnectionPointQueue DiscoverConnections()
    {
        List<ServiceEndpoint> result = [];
        // Failures while reading or validating names are logged, not rethrown. Endpoints added
        // before the failure stay in the result, and the configured entry is still checked
        // afterwards.
        try
        {
            // Read SCP Urls
            List<string> scps = _provider.GetNames();
            _logger.LogInformation($"Discovered {scps.Count} urls in SCP");

            // Validate urls
            foreach (string url in scps)
            {
                if (_serviceConnectionValidator.IsMatch(url))
                {
                    result.Add(new ServiceEndpoint()
                    {
                        Available = true,
                        Uri = new Uri(url)
                    });
                }
            }
            _logger.LogInformation($"Validated {result.Count} urls in SCP");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error discovering SCP Urls");
        }

        // Add from configuration
        if (_serviceConnectionValidator.IsMatch(_options.DisplayName))
        {
            _logger.LogInformation($"Adding {_options.DisplayName} from default configuration");
            // The configured address is added after the discovered ones, so it is last in the list
            // given to the queue.
            result.Add(new ServiceEndpoint()
            {
                Available = true,
                Uri = new Uri(_options.DisplayName)
            });
        }
        else
        {
            _logger.LogInformation($"{_options.DisplayName} from default configuration is not valid");
        }

        _logger.LogInformation($"Queueing {result.Count} possible connections");
        // Update cached list
        ServiceConnections = new ConnectionPointQueue(result);

        // Notify listeners
        ConnectionsChanged?.Invoke(this, EventArgs.Empty);
        // The property is replaced and listeners are notified before returning, so handlers see
        // the new queue.
        return ServiceConnections;
    }
}
