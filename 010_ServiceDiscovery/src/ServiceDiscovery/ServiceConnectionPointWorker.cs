/*
 * Runs service connection point discovery as a hosted background service. With no cron schedule
 * configured, it runs discovery once and returns. Otherwise it builds a Quartz scheduler that gets
 * jobs from the injected factory. It schedules one discovery job on the cron trigger, starts the
 * scheduler, then triggers an extra run after a delay. Setup errors are logged and stop the
 * worker.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;

namespace ServiceDiscovery;

public class ServiceConnectionPointWorker : BackgroundService
{
    private readonly ILogger _logger;
    private readonly JobSchedule _options;
    private readonly IJobFactory _jobFactory;
    private readonly IServiceConnectionDiscovery _serviceConnectionPoint;
    private IScheduler? _scheduler;

    public ServiceConnectionPointWorker(ILoggerFactory loggerFactory, JobSchedule options, IJobFactory jobFactory, IServiceConnectionDiscovery serviceConnectionPoint)
    {
        _logger = loggerFactory.CreateLogger("ServiceConnectionPointWorker");
        _options = options;
        _jobFactory = jobFactory;
        _serviceConnectionPoint = serviceConnectionPoint;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            if (string.IsNullOrEmpty(_options.Schedule))
            {
                _logger.LogWarning("No configuration given to look for connection periodically via SCP");
                _serviceConnectionPoint.DiscoverConnections();

                return;
            }

            _logger.LogInformation("Creating Service Connection Point Job Schedule and Trigger");
            _scheduler = await new StdSchedulerFactory().GetScheduler(stoppingToken);
            // Set before scheduling so the scheduler asks the injected factory, not its default,
            // to build job instances.
            _scheduler.JobFactory = _jobFactory;

            var job = JobBuilder.Create<ServiceConnectionPointDiscoveryJob>()
                .WithIdentity("SCPDiscoveryJob", "Configuration")
                .Build();

            var trigger = TriggerBuilder.Create()
                .WithIdentity("SCPDiscoveryTrigger", "Configuration")
                .WithCronSchedule(_options.Schedule)
                .Build();

            _logger.LogInformation("Scheduling job");

            var scheduled = await _scheduler.ScheduleJob(job, trigger, stoppingToken);
            _logger.LogInformation("Starting scheduler");
            await _scheduler.Start(stoppingToken);
            
            _logger.LogInformation("Triggering initial job run");
            // Task.Delay takes milliseconds, so a configured 5 waits 5000 ms before the manual
            // run.
            await Task.Delay(_options.InitialSynchronisationDelayInMilliseconds * 1000, stoppingToken);
            // Fires the job once outside its cron times, so discovery need not wait for the first
            // scheduled fire.
            await _scheduler.TriggerJob(job.Key, stoppingToken);
        }
        catch (FormatException fEx)
        {
            // An invalid cron expression surfaces here as a FormatException when the trigger is
            // built.
            _logger.LogError(fEx, $"Error in cron expression: {fEx.Message}");
            await StopAsync(stoppingToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Unknown error in creating job schedule: {ex.Message}");
            await StopAsync(stoppingToken);
        }
        
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Shutting down scheduler");
        // Null when no schedule was configured or setup failed before the scheduler was created.
        if (_scheduler != null)
            await _scheduler.Shutdown(cancellationToken);
        _logger.LogInformation("Stopping..");
        await base.StopAsync(cancellationToken);
    }
}

public class ConnectionPointQueue : Queue<ServiceEndpoint>
{
    public ConnectionPointQueue(IEnumerable<ServiceEndpoint> collection) : base(collection)
    {
    }
    
    /// <summary>
    /// Builds a new list on each access, keeping queue order but holding only endpoints whose
    /// HasChanged is true.
    /// </summary>
    public List<ServiceEndpoint> ValidConnectionPoints => this.Where(x => x.HasChanged).ToList();
}
