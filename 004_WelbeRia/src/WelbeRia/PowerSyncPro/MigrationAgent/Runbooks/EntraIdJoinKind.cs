namespace WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;

/// <summary>
/// How a device joins Entra ID: with a bulk enrollment token, or by Autopilot.
/// </summary>
public enum EntraIdJoinKind
{
    BulkEnrollment,
    Autopilot
}
