/*
 * Directories a device can join: none, Active Directory, or Entra ID (AzureAD).
 */
namespace WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;

public enum DirectoryJoinType
{
    [DisplayName("None")]
    None,
    [DisplayName("Active Directory")]
    ActiveDirectory,
    [DisplayName("Entra ID")]
    AzureAD
}
