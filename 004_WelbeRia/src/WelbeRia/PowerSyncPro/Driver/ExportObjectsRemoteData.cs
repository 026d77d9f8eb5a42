/*
 * Carries the directory name, recycle bin flag and sync profile for an export.
 */
namespace WelbeRia.PowerSyncPro.Driver;

public class ExportObjectsRemoteData
{
    public bool RecyleBinEnabled { get; set; }

    public string DirectoryName { get; set; }

    public SyncProfileData SyncProfile { get; set; }
}
