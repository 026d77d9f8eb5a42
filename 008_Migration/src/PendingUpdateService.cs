/*
 * Waits in five-minute steps until the execution gate reports it can retry, catches up once on a
 * scheduled run overdue by more than five minutes, then flushes submitted updates and runs the job
 * every five minutes until the host or application stops.
 */
using Microsoft.Extensions.Hosting;

namespace Migration;

[HostedService]
public class PendingUpdateService(
    ISubmitter _submitter,
    IScheduledJob _scheduledJob,
    IRetryableOperation _executionGate) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!_executionGate.IsRetryable && !stoppingToken.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromMinutes(5), stoppingToken);
        }

        if (stoppingToken.IsCancellationRequested)
        {
            return;
        }

        var nextRun = _scheduledJob.GetNextRun();
        if (nextRun is not null
            && nextRun.Value.Add(TimeSpan.FromMinutes(5)) < DateTime.Now)
        {
            await _scheduledJob.RunJobAsync();
            await _submitter.CheckAsync();
        }

        while (!stoppingToken.IsCancellationRequested && !ApplicationLifecycle.IsStopping)
        {
            await Task.Delay(TimeSpan.FromMinutes(5), stoppingToken);

            // Continue re-tests the loop condition, which is now false, so the loop ends without a
            // final flush.
            if (stoppingToken.IsCancellationRequested || ApplicationLifecycle.IsStopping)
            {
                continue;
            }

            await _submitter.CheckAsync();
            await _scheduledJob.RunJobAsync();
        }
    }
}
