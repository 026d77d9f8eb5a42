namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Configuration;

/// <summary>
/// When discovery runs; bound from the "ServiceConnectionPointDiscovery" section. No cron
/// expression means one run at start.
/// </summary>
public class ServiceConnectionPointDiscovery
{
    public int StartupDelayInSeconds { get; set; }
    public string? CronExpression { get; set; }
}
