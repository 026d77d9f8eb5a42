/*
 * Mutable holder for a HighestCommittedUsn value and an optional DefaultNamingContext string.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public class DirectoryImportState
    {
        public long HighestCommittedUsn { get; set; }

        public string? DefaultNamingContext { get; set; }
    }
}
