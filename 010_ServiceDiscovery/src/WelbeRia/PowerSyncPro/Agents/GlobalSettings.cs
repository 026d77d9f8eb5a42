namespace WelbeRia.PowerSyncPro.Agents;

/// <summary>
/// The settings an agent keeps once registered; their names are the setting names.
/// </summary>
public interface IGlobalSettings
{
    Guid? AgentId { get; set; }
    int RequiresDomainUpdate { get; set; }
    int UseCertificateAuthentication { get; set; }
    string AgentCertificateThumbprint { get; set; }
    string ServerCertificateThumbprint { get; set; }
    string PowerSyncProKey { get; set; }
    string PowerSyncProServerUrl { get; set; }
}

public class GlobalSettings : IGlobalSettings
{
    public Guid? AgentId { get; set; }
    public int RequiresDomainUpdate { get; set; }
    public int UseCertificateAuthentication { get; set; }
    public string AgentCertificateThumbprint { get; set; }
    public string ServerCertificateThumbprint { get; set; }
    public string PowerSyncProKey { get; set; }
    public string PowerSyncProServerUrl { get; set; }
}
