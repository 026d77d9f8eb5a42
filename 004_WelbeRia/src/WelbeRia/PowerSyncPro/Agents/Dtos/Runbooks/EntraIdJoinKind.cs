namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks;

/// <summary>
/// How a device joins Entra ID: with a bulk enrollment token, or with a given provisioning package (Autopilot).
/// </summary>
public enum EntraIdJoinKind
{
    BulkEnrollment,
    Autopilot
}
