/*
 * A Quartz job that runs connection discovery once per execution and logs its start. The returned
 * queue is discarded. Any exception is logged rather than rethrown, so the scheduler always sees
 * success.
 */
using System;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Quartz;

namespace ServiceDiscovery
{
    public class ServiceConnectionPointDiscoveryJob : IJob
    {
        private readonly ILogger logger;
        private readonly IServiceConnectionDiscovery serviceDiscovery;

        public ServiceConnectionPointDiscoveryJob(ILoggerFactory loggerFactory, IServiceConnectionDiscovery serviceDiscovery)
        {
            this.logger = loggerFactory.CreateLogger("Service Connection Point Discovery Job");
            this.serviceDiscovery = serviceDiscovery;
        }

        public Task Execute(IJobExecutionContext context)
        {
            this.logger.LogInformation("Executing Service Connection Point Discovery Job");
            try
            {
                // The result is unused here; the discovery's own state and event carry it.
                var connections = this.serviceDiscovery.DiscoverConnections();
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error executing Service Connection Point Discovery Job: " + ex.Message);
            }

            // The work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;

        }

    }
}
