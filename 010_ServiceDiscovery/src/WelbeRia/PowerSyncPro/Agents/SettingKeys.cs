namespace WelbeRia.PowerSyncPro.Agents;

/// <summary>
/// Names of the values AgentBase caches in the agent settings, and the registry value it falls back
/// to for the domain name.
/// </summary>
public static class SettingKeys
{
    public const string AgentId = AgentSettings.AgentId;
    public const string ComputerName = AgentSettings.ComputerName;
    public const string DomainName = AgentSettings.DomainName;
    public const string DomainSid = AgentSettings.DomainSid;
    public const string WindowsUpdateRegistryKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters";
    public const string WindowsUpdateDomain = "Domain";
}
