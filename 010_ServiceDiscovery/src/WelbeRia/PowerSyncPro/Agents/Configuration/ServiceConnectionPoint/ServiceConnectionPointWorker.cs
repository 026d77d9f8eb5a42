/*
 * A hosted service that runs service connection discovery once, or on a cron schedule. With no
 * CronExpression it calls the context directly and ends. Otherwise it creates a Quartz scheduler
 * that builds jobs through the registered IJobFactory and schedules the discovery job with a cron
 * trigger. It then starts the scheduler, waits StartupDelayInSeconds and fires the job once, so
 * the first run does not wait for the cron time. Any failure is logged and the service stops its
 * scheduler.
 */
using WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;

namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint;

[SingletonAttribute]
public class ServiceConnectionPointWorker :BackgroundService
{
    private readonly ILogger _logger;
    private readonly ServiceConnectionPointDiscovery _cfg;
    private readonly IServiceConnectionContext _context;

    private readonly IJobFactory _jobFactory;
    private IScheduler? _scheduler;

    public ServiceConnectionPointWorker(ILoggerFactory loggerFactory, ServiceConnectionPointDiscovery cfg, IJobFactory jobFactory, IServiceConnectionContext context)
    {
        _logger = loggerFactory.CreateLogger("Service Connection Point Worker");
        _cfg=cfg;
        _jobFactory = jobFactory;
        _context = context;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            // Null and empty both select the one-off path, and no scheduler is created.
            if (string.IsNullOrEmpty(_cfg.CronExpression))
            {
                _logger.LogWarning("Cron expression not set. Running service connection provider once and exiting");
                _context.GetServiceConnections();
                return;
            }
            _logger.LogInformation("Starting Quartz scheduler");

            _scheduler = await new StdSchedulerFactory().GetScheduler(stoppingToken);
           
            // Must be set before the job is scheduled, so Quartz asks the dependency container for
            // ServiceConnectionPointDiscoveryJob and can supply its constructor arguments.
            _scheduler.JobFactory = _jobFactory;
            
            // Setup the job
            var jobBuilder = JobBuilder.Create<Discovery.ServiceConnectionPointDiscoveryJob>()
                .WithIdentity("SendAnalyticsJob", "talon.ai");
            var job = jobBuilder.Build();

            // Setup the trigger
            var trigger = TriggerBuilder.Create()
                .WithIdentity("SendAnalyticsJob.trigger", "talon.ai")
                .WithCronSchedule(_cfg.CronExpression)
                .Build();
            _logger.LogInformation("Scheduling job");
            // Schedule the job with the trigger
            var ft = await _scheduler.ScheduleJob(job, trigger, stoppingToken);
            _logger.LogInformation("Starting scheduler");
            await _scheduler.Start(stoppingToken);
            _logger.LogInformation("Scheduler started");
            // Seconds are turned into milliseconds, so 30 becomes 30000. If the host stops during
            // the wait, the cancellation lands in the general catch below.
            await Task.Delay(_cfg.StartupDelayInSeconds*1000, stoppingToken);
            // Fires the job at once, in addition to the cron trigger.
            await _scheduler.TriggerJob(job.Key, stoppingToken);
        }
        catch (FormatException ex)
        {
            _logger.LogError(ex,"CRON FORMAT ERROR, SHUTTING SERVICE DOWN PLEASE CHECK CRON EXPRESSION: "+ex.Message);
            await StopAsync(stoppingToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "INTERNAL ERROR, SHUTTING SERVICE DOWN: "+ex.Message);
            await StopAsync(stoppingToken);
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // When no scheduler was created (one-off mode, or a failure before the scheduler existed),
        // this returns without calling base.StopAsync.
        if (_scheduler ==null) return;
        _logger.LogInformation("Shutting down scheduler");
        await _scheduler!.Shutdown(cancellationToken);
        _logger.LogInformation("Scheduler shutdown");
        // The base call cancels the token given to ExecuteAsync and waits for ExecuteAsync to
        // finish.
        await base.StopAsync(cancellationToken);
    }
}
