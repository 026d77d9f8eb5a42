/*
 * Runs a background loop that waits until a gate reports retryable, then harvests user profiles at
 * most once a day and sends them to "/userProfiles". The next due time is stored as ticks in a
 * registry value named "UserHarvest", so the schedule carries over when the agent restarts. An
 * extension also turns an account translation into one login name: first a single SAM name
 * prefixed with the domain, then a single UPN.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Migration;

[HostedService]
public class UserProfileHarvester : BackgroundService
{
    private static string? _harvestFile;
    private static string? _gatherFile;
    private readonly DeviceInfoProvider _deviceInfoProvider;
    private readonly ApiClient _rpcClient;
    private readonly IAgentSettings _agentSettings;
    private readonly ILoggingContext _logger;
    private readonly TimeManager _taskScheduler;
    private readonly IRetryableOperation _settingsController;
    private readonly AgentOptions _exceptionHandlingService;

    public UserProfileHarvester(
        DeviceInfoProvider deviceInfoProvider,
        ApiClient rpcClient,
        IAgentSettings agentSettings,
        ILoggerFactory loggerFactory,
        IScheduledJob appTokenReader,
        TimeManager taskScheduler,
        IRetryableOperation settingsController,
        AgentOptions exceptionHandlingService)
    {
        _logger = new MigrationAgent2(loggerFactory.CreateLogger("User Profile Harvest"), appTokenReader);
        _deviceInfoProvider = deviceInfoProvider;
        _rpcClient = rpcClient;
        _agentSettings = agentSettings;
        _taskScheduler = taskScheduler;
        _settingsController = settingsController;
        _exceptionHandlingService = exceptionHandlingService;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Yields so the host's start is not held up by the synchronous polling below.
        await Task.Yield();

        // Polls every five seconds; SuppressThrowing stops cancellation from throwing, so the
        // token check ends the loop.
        while (!_settingsController.IsRetryable)
        {
            if (stoppingToken.IsCancellationRequested)
                break;
            await Task.Delay(5000, stoppingToken).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
        }

        while (!stoppingToken.IsCancellationRequested)
        {
            // A missing value gives 0 ticks, the earliest DateTime, so the first pass harvests at
            // once.
            var ticks = (long?)_exceptionHandlingService.GetFromRegistry("UserHarvest") ?? 0;
            var harvestTime = new DateTime(ticks);

            if (DateTime.Now > harvestTime)
            {
                HarvestUserProfiles();
                // The next run is due one day from now, e.g. a harvest at 09:00 schedules the next
                // for 09:00 tomorrow.
                harvestTime = DateTime.Now.AddDays(1);
                _exceptionHandlingService.AddToRegistry("UserHarvest", harvestTime.Ticks);
            }

            // Sleeps until the due time, then the loop re-reads the stored value.
            await _taskScheduler.DelayForRealTime(harvestTime - DateTime.Now, stoppingToken);
        }
    }

    private async void HarvestUserProfiles()
    {
        _logger.ReportInfo("Harvesting user profiles");
        try
        {
            var profile = _agentSettings.HarvestUserProfiles(_deviceInfoProvider, _logger);

            // A null result means nothing to send, and the closing log line is skipped too.
            if (profile is null)
                return;
            
            // The noun is plural unless exactly one profile was harvested.
            _logger.ReportInfo(
                $"Harvested {profile.Profiles.Count()} user profile{(profile.Profiles.Count() == 1 ? string.Empty : "s")}");
            await _rpcClient.SendMessageNoResponseAsync("/userProfiles", profile);
        }
        catch (Exception e)
        {
            // Errors are logged, not rethrown, so the closing log line still runs.
            _logger.Error(e, "HarvestUserProfiles failed");
        }

        _logger.ReportInfo("Finished harvesting user profiles");
    }
}

public static class NameTranslationExtensions
{
    /// <summary>
    /// Returns null when the translation is null or no single candidate exists. More than one SAM
    /// name is logged and falls through to the UPN check. More than one UPN is logged and yields
    /// null.
    /// </summary>
    public static string? TranslateAccountName(this AccountTranslation translation, string loginName, string domain, ILoggingContext logger, bool currentSam = true, bool resolveMultipleToUpn = true)
    {
        if (translation is null)
            return null;

        if (currentSam)
        {
            if (translation.SamAccountNames.Count > 0)
            {
                if (translation.SamAccountNames.Count > 1)
                {
                    logger.Warning("User '{0}' has multiple SAM account name translations, none will be used.", loginName);
                }
                else
                {
                    // For example, domain CORP and SAM name jdoe give CORP\jdoe.
                    return domain + "\\" + translation.SamAccountNames.First();
                }   
            }
        }
        
        if (resolveMultipleToUpn)
        {
            if (translation.UserPrincipalNames.Count > 0)
            {
                if (translation.UserPrincipalNames.Count > 1)
                {
                    logger.Warning("User '{0}' has multiple to UPN translations.", loginName);
                }
                else
                {
                    return translation.UserPrincipalNames.First();
                }    
            }

        }
        return null;
    }
}
