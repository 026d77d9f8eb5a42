/*
 * Names the source and target directories for an offline domain join.
 */
namespace WelbeRia.PowerSyncPro.Driver;

public class OfflineDomainJoinRemoteData
{
    public string SourceDirectoryName { get; set; }

    public string TargetDirectoryName { get; set; }
}
