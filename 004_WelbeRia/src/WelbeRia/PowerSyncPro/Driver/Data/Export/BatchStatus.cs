/*
 * Export batch states, from None (0) through Pending and InProgress to Completed or Failed.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data.Export;

public enum BatchStatus
{
    None  = 0,
    Pending = 1,
    InProgress = 2,
    Completed = 3,
    Failed = 4
}
