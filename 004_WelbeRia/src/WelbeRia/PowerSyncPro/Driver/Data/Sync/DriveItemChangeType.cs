/*
 * Kinds of change to a drive item, with None as the default zero value.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data.Sync;

public enum DriveItemChangeType
{
    None,
    Create,
    ContentOnlyUpdate,
    MetaDataOnlyUpdate,
    FullUpdate,
    Rename,
    RestoreFromRecycleBin,
    Delete
}
