/*
 * Names the source and target directories for a password sync.
 */
namespace WelbeRia.PowerSyncPro.Driver;

public class PasswordSyncRemoteData
{
    public string SourceDirectoryName { get; set; }

    public string TargetDirectoryName { get; set; }
}
