/*
 * Gives the wait before the next runbook fetch as a growing backoff. The constructor reads
 * PollingInterval in minutes, using 60 if reading or parsing fails, and precomputes power-of-two
 * minute steps that end at that interval. GetElapsed reads a stored cycle counter, returns the
 * matching step and advances the counter up to 7. Reset jumps the counter to 7, so later calls
 * return the full interval.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Migration
{
    /// <summary>
    /// Helper methods for dynamically generating an incremental polling backoff sequence.
    /// </summary>
    public class RunbookFetchScheduler : IElapsedClock
    {
        private readonly AgentOptions _persistentConfigurationService;
        private readonly int _pollingInterval;
        private IReadOnlyList<TimeSpan> _backoffs;
        
        public RunbookFetchScheduler(
            IConfiguration configuration,
            AgentOptions persistentConfigurationService,
            ILogger<RunbookFetchScheduler> logger)
        {
            _persistentConfigurationService = persistentConfigurationService;
            try
            {
                // A missing key makes ToString throw, so it also falls into the catch and gets the
                // default.
                _pollingInterval = Convert.ToInt32(configuration["PollingInterval"].ToString());
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error reading polling interval, defaulting to 60 minutes");
                _pollingInterval = 60;
            }
            _backoffs = GetBackoffs(TimeSpan.FromMinutes(_pollingInterval));
        }
        
        public TimeSpan GetElapsed()
        {
            int index = _persistentConfigurationService.GetNumber("RunbookFetchCycle") ?? 1; // Start at 1  
            index = Math.Clamp(index, 1, 7); // Clamp between 1 and 7

            // Index 1 maps to entry 0. Min covers shorter lists: a 3-minute interval gives [1, 2,
            // 3], so indexes 3 to 7 all yield 3 minutes.
            TimeSpan delay = _backoffs[Math.Min(_backoffs.Count - 1, index - 1)];

            if (index < 7)
            {
                int nextIndex = Math.Max(index, 1) + 1;
                // Storing the advanced counter makes the next call wait one step longer, until 7
                // is reached and the value stops changing.
                _persistentConfigurationService.AddValue("RunbookFetchCycle", nextIndex);
            }

            return delay;
        }
        
        public void Reset()
        {
            int currentIndex = _persistentConfigurationService.GetNumber("RunbookFetchCycle") ?? 1;
            // A counter that is already 7 or more is left as it is.
            if (currentIndex < 7)
            {
                _persistentConfigurationService.AddValue("RunbookFetchCycle", 7); // Max time between polling defaults to 60 minutes
            }
        }
        
        /// <summary>
        /// Builds up to n = desiredBackoffs - 1 rising powers of two that stay below the interval,
        /// then adds the interval itself. With 60 minutes this gives 1, 2, 4, 8, 16, 32, 60.
        /// </summary>
        private static IReadOnlyList<TimeSpan> GetBackoffs(TimeSpan pollingInterval, int desiredBackoffs = 7)
        {
            if (pollingInterval <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(pollingInterval));
            if (desiredBackoffs < 1) throw new ArgumentOutOfRangeException(nameof(desiredBackoffs));

            int totalMinutes = (int)Math.Round(pollingInterval.TotalMinutes);
            if (totalMinutes < 1) totalMinutes = 1;

            if (desiredBackoffs == 1)
            {
                return [TimeSpan.FromMinutes(totalMinutes)];
            }

            int n = desiredBackoffs - 1;

            if (totalMinutes <= 1)
            {
                return [TimeSpan.FromMinutes(totalMinutes)];
            }

            // Taking one off keeps an exact power of two out of the steps. For 64, Log2(63) = 5,
            // so the steps stop at 32 before the final 64.
            uint T = (uint)(totalMinutes - 1);

            int floorLog2 = BitOperations.Log2(T);
            // Starts at the exponent that leaves the n highest powers below the interval. For 1440
            // minutes, Log2(1439) = 10 and startExp = 5, giving 32 through 1024, then 1440.
            int startExp = Math.Max(0, floorLog2 - (n - 1));

            var result = new List<TimeSpan>(desiredBackoffs);

            for (int k = 0; k < n; k++)
            {
                long v = 1L << (startExp + k);
                if (v >= totalMinutes) break;
                result.Add(TimeSpan.FromMinutes(v));
            }

            result.Add(TimeSpan.FromMinutes(totalMinutes));

            return result;
        }

    }
}
