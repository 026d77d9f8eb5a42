/*
 * Kinds of drive item found during discovery; Unknown is the default zero value.
 */
namespace WelbeRia.PowerSyncPro.Driver.EntraId.Discovery;

public enum DriveItemType
{
    Unknown,
    File,
    Folder,
    Root,
    ListItem,
    SpecialFolder
}
