/*
 * Lets Quartz create jobs through dependency injection, resolving each fired job's type from the
 * service provider and doing nothing when jobs are returned.
 */
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Spi;

namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint;

public class DiscoveryJobFactory(IServiceProvider serviceProvider): IJobFactory
{
    /// <inheritdoc />
    public IJob? NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
    {
        // GetRequiredService throws if the type isn't registered, and a registered type that isn't
        // an IJob yields null.
        return serviceProvider.GetRequiredService(bundle.JobDetail.JobType) as IJob;
    }

    /// <inheritdoc />
    public void ReturnJob(IJob job)
    {
    }
}
