/*
 * Mutable summary of a directory's properties; ExchangeSchemaVersion is nullable, so an unset
 * version stays distinct from zero, and LegacyExchangeDnRoot and DomainSid may be null.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public class DirectoryInfo
    {
        public long HighestCommittedUsn { get; set; }

        public int? ExchangeSchemaVersion { get; set; }

        public int NextSchemaUsn { get; set; }

        public bool RecycleBinEnabled { get; set; }

        public string? LegacyExchangeDnRoot { get; set; }

        public string? DomainSid { get; set; }

        public string Name { get; set; }

        public string DefaultNamingContext { get; set; }

        public string ShortDomainName { get; set; }
    }
}
