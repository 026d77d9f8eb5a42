using System.Resources;

namespace WelbeRia.PowerSyncPro.SyncAgent.Resources;

/// <summary>The sync agent's messages, from AgentResource.resx.</summary>
internal static class AgentResource
{
    private static readonly ResourceManager ResourceManager = new(typeof(AgentResource));

    internal static string MSG_FindDomainNameError => ResourceManager.GetString(nameof(MSG_FindDomainNameError))!;

    internal static string MSG_DriverInitialiseConnectionError => ResourceManager.GetString(nameof(MSG_DriverInitialiseConnectionError))!;

    internal static string MSG_SyncSidHistoryCompleted => ResourceManager.GetString(nameof(MSG_SyncSidHistoryCompleted))!;

    internal static string MSG_DriverSyncUserSidHistoryError => ResourceManager.GetString(nameof(MSG_DriverSyncUserSidHistoryError))!;

    internal static string MSG_ServerConnectionEndedUnexpectedly => ResourceManager.GetString(nameof(MSG_ServerConnectionEndedUnexpectedly))!;
}

/// <summary>Names of the sync agent's jobs.</summary>
internal static class SyncJobTypes
{
    internal const string SidHistorySync = "SidHistorySync";
}
