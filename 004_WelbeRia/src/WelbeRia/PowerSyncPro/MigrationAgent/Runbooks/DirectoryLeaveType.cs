/*
 * Directories a device can leave: the same choices as for joining, plus AllDirectory, shown as
 * "All Directories".
 */
namespace WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;

public enum DirectoryLeaveType
{
    [DisplayName("None")]
    None,
    [DisplayName("Active Directory")]
    ActiveDirectory,
    [DisplayName("Entra ID")]
    AzureAD,
    [DisplayName("All Directories")]
    AllDirectory
}
