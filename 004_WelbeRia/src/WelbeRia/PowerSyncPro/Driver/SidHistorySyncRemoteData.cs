/*
 * Names the source and target directories for a SID history sync.
 */
namespace WelbeRia.PowerSyncPro.Driver;

public class SidHistorySyncRemoteData
{
    public string SourceDirectoryName { get; set; }

    public string TargetDirectoryName { get; set; }
}
