namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Configuration;

/// <summary>
/// Where to search for service connection points; bound from the "ServiceConnectionPointSettings"
/// section. A null ContainerPath means the configuration partition read from RootDSE.
/// </summary>
public class ServiceConnectionPointSettings
{
    public string? Domain { get; set; }
    public string? ContainerPath { get; set; }
    public string? UserName { get; set; }
    public string? Password { get; set; }
}
