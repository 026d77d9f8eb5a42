/*
 * Lets Quartz build each job through the dependency-injection container, so job constructors
 * receive their dependencies.
 */
using Quartz;
using Quartz.Spi;

namespace ServiceDiscovery
{
    public class DependencyJobFactory : IJobFactory
    {
        private readonly IServiceProvider IDOC;

        public DependencyJobFactory(IServiceProvider serviceProvider)
        {
            IDOC = serviceProvider;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            // Throws if the job's type is not registered in the container.
            return (IJob)IDOC.GetRequiredService(bundle.JobDetail.JobType);
        }

        public void ReturnJob(IJob job)
        {
        }
    }
}
