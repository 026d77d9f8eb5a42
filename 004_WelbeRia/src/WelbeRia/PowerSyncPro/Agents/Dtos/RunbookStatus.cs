namespace WelbeRia.PowerSyncPro.Agents.Dtos;

/// <summary>
/// NotStarted is 0, so an unset status reads as not started. Values follow declaration order, so
/// inserting a member shifts every later number.
/// </summary>
public enum RunbookStatus
{
    NotStarted,
    InProgress,
    Complete,
    Failed,
    Stopped
}
