/*
 * Settings for OneDrive subscriptions, defaulting to 28-day validity, an 8-day expiration
 * threshold, empty client state and an Event Hub target.
 */
namespace WelbeRia.PowerSyncPro.DataMigration;

public class OneDriveSubscriptionOptions
{
    public string ClientState { get; set; } = string.Empty;
    public int ExpirationThresholdInDays { get; set; } = 8;
    public int SubscriptionValidityLengthInDays { get; set; } = 28;
    public EventHubConfig EventHub { get; set; } = new EventHubConfig();
    public string TenantDomain { get; set; } = "sampletenant.example";
}

/// <summary>
/// Event Hub namespace and name, both empty until configured.
/// </summary>
public class EventHubConfig
{
    public string Namespace { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
