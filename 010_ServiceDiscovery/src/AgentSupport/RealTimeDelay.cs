/*
 * Waits until a UTC deadline computed once at the start, sleeping at most one minute at a time and
 * re-reading the clock after each sleep, so the wait ends by wall-clock time rather than by the
 * sum of the sleeps.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WelbeRia.PowerSyncPro.Agents;

namespace AgentSupport
{
    internal class RealTimeDelay : IRealTimeDelay
    {
        private static readonly TimeSpan timeSpan = TimeSpan.FromMinutes(1);

        public async Task DelayForRealTime(TimeSpan timeSpan, CancellationToken cancellationToken)
        {
            var finalTime = DateTime.UtcNow.Add(timeSpan);
            while (true)
            {
                // For 2.5 minutes: two one-minute sleeps, then a final 30-second sleep ends the
                // loop.
                var timeDiff = finalTime - DateTime.UtcNow;
                if (timeDiff.TotalMinutes < 0)
                {
                    //in the past
                    break;
                }
                else if (timeDiff.TotalMinutes < RealTimeDelay.timeSpan.TotalMinutes)
                {
                    //less than a minute remaining
                    await Task.Delay(timeDiff, cancellationToken);
                    break;
                }
                await Task.Delay(RealTimeDelay.timeSpan, cancellationToken);
            }
        }
    }
}
