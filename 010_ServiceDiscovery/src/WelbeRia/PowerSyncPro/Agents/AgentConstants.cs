namespace WelbeRia.PowerSyncPro.Agents;

public static class AgentConstants
{
    /// <summary>
    /// The setting IsRegistered reads the server certificate thumbprint from.
    /// </summary>
    public const string SERVER_THUMBPRINT_SETTING_NAME = nameof(GlobalSettings.ServerCertificateThumbprint);
}
