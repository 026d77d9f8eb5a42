/*
 * Tells which directories a leave type asks to leave: AllDirectory means both, AzureAD and
 * ActiveDirectory one each, and any other value neither.
 */
namespace WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;

public static class DirectoryLeaveTypeExtensions
{
    public static bool ShouldLeaveAzureAd(this DirectoryLeaveType directoryLeaveType)
    {
        return directoryLeaveType == DirectoryLeaveType.AzureAD || directoryLeaveType == DirectoryLeaveType.AllDirectory;
    }

    public static bool ShouldLeaveActiveDirectory(this DirectoryLeaveType directoryLeaveType)
    {
        return directoryLeaveType == DirectoryLeaveType.ActiveDirectory || directoryLeaveType == DirectoryLeaveType.AllDirectory;
    }
}
