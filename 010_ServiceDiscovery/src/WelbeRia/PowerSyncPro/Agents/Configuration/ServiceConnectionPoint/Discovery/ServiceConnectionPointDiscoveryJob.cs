/*
 * A Quartz job that, each time it fires, asks the shared service connection context to run
 * discovery again. A failed run is logged and not rethrown, so Execute always returns a completed
 * task.
 */
using Microsoft.Extensions.Logging;
using Quartz;

namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Discovery;

public class ServiceConnectionPointDiscoveryJob : IJob
{
    private readonly ILogger _logger;
    private readonly IServiceConnectionContext _service;

    public ServiceConnectionPointDiscoveryJob(ILoggerFactory loggerFactory, IServiceConnectionContext serviceConnectionContext)
    {
        _logger = loggerFactory.CreateLogger("DiscoveryJob");
        _service = serviceConnectionContext;
    }

    public Task Execute(IJobExecutionContext context)
    {
        _logger.LogInformation("Running service connection point discovery");
        try
        {
            // The return value is not used.
            _service.GetServiceConnections();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred during job execution: "+ex.Message);
        }

        // The work above is synchronous, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
