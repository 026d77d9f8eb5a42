/*
 * Pairs a source and a target SamAccountName, either of which may be null.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public class SidHistorySyncData
    {
        public string? SourceSamAccountName { get; set; }
        public string? TargetSamAccountName { get; set; }
    }
}
