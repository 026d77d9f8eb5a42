/*
 * Holds a startup delay in seconds and a cron expression.
 */
namespace ServiceDiscovery
{
    public class JobSchedule
    {
        public JobSchedule()
        {
        }

        public int StartupDelayInSeconds { get; set; }
        public string CronExpression { get; set; }


    }
}
