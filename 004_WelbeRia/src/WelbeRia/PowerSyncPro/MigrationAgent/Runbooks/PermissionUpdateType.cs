/*
 * How permissions change, in growing scope: not at all, add only, or add and remove.
 */
namespace WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;

public enum PermissionUpdateType
{
    [DisplayName("Don't update permissions")]
    DoNotUpdate,
    [DisplayName("Only add permissions")]
    OnlyAdd,
    [DisplayName("Add and remove permissions")]
    AddAndRemove
}
