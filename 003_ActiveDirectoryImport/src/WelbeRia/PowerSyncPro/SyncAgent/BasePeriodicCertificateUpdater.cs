/*
 * Periodically refreshes stored related-agent certificate details in the background. The
 * constructor reads an optional minute interval from configuration. A derived class supplies the
 * fetch through GetLatestAgents and drives the loop by awaiting Run. Run sleeps one interval,
 * fetches, and hands any non-null result to the certificate storage until cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.SyncAgent
{
    public abstract class BasePeriodicCertificateUpdater
    {
        private readonly IAgentCertificatesStorage _certificateStorage;
        private readonly ILogger _logger;
        private TimeSpan? _checkPeriod;

        public BasePeriodicCertificateUpdater(IConfiguration configuration, IAgentCertificatesStorage certificateStorage, ILoggerFactory loggerFactory)
        {
            _certificateStorage = certificateStorage;
            _logger =  loggerFactory.CreateLogger("Periodic Related Agent Updated");
            _checkPeriod = default;

            // A missing or non-integer setting leaves the period null, which makes Run return at
            // once; "15" gives a 15-minute wait.
            if (Int32.TryParse(configuration.GetSection("Options")["RelatedAgentCheckPeriodMinutes"], out int minutes))
            {
                _checkPeriod = TimeSpan.FromMinutes(minutes);
            }
        }

        protected async Task Run(CancellationToken cancellationToken)
        {
            if (!_checkPeriod.HasValue)
            {
                return;
            }

            while (!cancellationToken.IsCancellationRequested)
            {
                // The wait comes first, so the first fetch happens one full period after Run
                // starts; cancelling during the wait throws out of Run instead of reaching the
                // break below.
                await Task.Delay(_checkPeriod.Value, cancellationToken);

                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                _logger.LogInformation("Asking for the latest related agent details");
                try
                {
                    var agent = await GetLatestAgents();
                    if (agent != null)
                    {
                        _certificateStorage.StoreCertificates(agent);
                        _logger.LogInformation("Updated latest related agent details");
                    }
                }
                catch (Exception ex)
                {
                    // Fetch and store failures are only logged, so the loop keeps running and
                    // tries again next period.
                    _logger.LogWarning(ex, "Cound not get latest agent details - {message}", ex.Message);
                }
            }
        }

        protected abstract Task<AgentPublicDetailsHeader?> GetLatestAgents();
    }
}
