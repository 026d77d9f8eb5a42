/*
 * Builds the endpoints the agent may connect to. Proxy URLs from discovery are filtered through
 * the validator, and the configured default URI is appended last if it also passes. The result is
 * stored as a queue and announced through an event. Each call rebuilds the queue from scratch and
 * replaces the previous one.
 */
using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Discovery;
using Quartz;

namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint;

/// <summary>
/// Service connection context
/// </summary>
public class ServiceConnectionContext : IServiceConnectionContext
{
    private readonly ILogger _logger;
    private readonly IProxyDiscoveryClient _proxyDiscoveryClient;
    private readonly IAgentConfigurationContext _agentConfigurationContext;
    private readonly IServiceConnectionValidator _serviceConnectionValidator;

    public ServiceConnectionContext(ILoggerFactory loggerFactory,
        IProxyDiscoveryClient proxyDiscoveryClient,
        IAgentConfigurationContext agentConfigurationContext,
        IServiceConnectionValidator serviceConnectionValidator)
    {
        _logger = loggerFactory.CreateLogger(nameof(ServiceConnection));
        _proxyDiscoveryClient = proxyDiscoveryClient;
        _agentConfigurationContext = agentConfigurationContext;
        _serviceConnectionValidator = serviceConnectionValidator;
    }

    /// <summary>
    /// Raised at the end of every GetServiceConnections call, after ServiceConnections already
    /// holds the new queue.
    /// </summary>
    public event EventHandler? Connections_Refreshed;

    /// <summary>
    /// Null until GetServiceConnections first runs.
    /// </summary>
    public ServiceConnectionQueue? ServiceConnections { get; private set; }

    public ServiceConnectionQueue GetServiceConnections()
    {
        var validConnections = new List<ServiceConnection>();
        
        // A discovery or URI-parsing failure is logged and swallowed. Connections added before the
        // failure are kept, and the default URI is still tried.
        try
        {
            var proxyUris = _proxyDiscoveryClient.GetProxyUrls();

            _logger.LogInformation($"List<ServiceConnection> (scp): received {proxyUris.Count} service connection(s).");

            foreach (var proxyUri in proxyUris)
            {
                // Rejected URLs are dropped without their own log entry; only the received and
                // returned counts are logged.
                if (!_serviceConnectionValidator.Validate(proxyUri))
                {
                    continue;
                }

                validConnections.Add(new ServiceConnection()
                {
                    Available = true,
                    Uri = new Uri(proxyUri)
                });
            }

            _logger.LogInformation($"List<ServiceConnection> (scp): returning {validConnections.Count} service connection(s).");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Build up service connection(s)");
        }
        
        // This runs outside the try, so the default is offered even when discovery fails. For
        // example, two valid proxies plus a valid default give a three-entry list with the default
        // last.
        if (_serviceConnectionValidator.Validate(_agentConfigurationContext.DefaultUri)) 
        {
            _logger.LogInformation("(cds): adding default service connection (" + _agentConfigurationContext.DefaultUri + ").");

            validConnections.Add(new ServiceConnection()
            {
                Available = true,
                Uri = new Uri(_agentConfigurationContext.DefaultUri!)
            });
        }
        else
        {
            _logger.LogInformation(_agentConfigurationContext.DefaultUri + " invalid, skipping.");
        }
        _logger.LogInformation($"(cds): returning {validConnections.Count} valid service connection(s).");

        ServiceConnections = new ServiceConnectionQueue(validConnections);
        
        // Send notification
        Connections_Refreshed?.Invoke(this, EventArgs.Empty);
        
        return ServiceConnections;
    }
}
