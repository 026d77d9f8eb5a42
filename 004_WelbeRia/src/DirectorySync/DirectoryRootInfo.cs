/*
 * Plain data holders for directory server facts, where RootDseInfo keeps only the highest
 * committed USN and default naming context that DirectoryServerInfo also has.
 */
namespace DirectorySync;

public class DirectoryServerInfo
{
    public long HighestCommittedUsn { get; set; }
    /// <summary>
    /// Nullable, so a missing Exchange schema version stays distinct from zero.
    /// </summary>
    public int? ExchangeSchemaVersion { get; set; }
    public int NextSchemaUsn { get; set; }
    public bool RecycleBinEnabled { get; set; }
    public string LegacyExchangeDnRoot { get; set; }
    public string DomainSid { get; set; }
    public string Name { get; set; }
    public string DefaultNamingContext { get; set; }
    public string ShortDomainName { get; set; }
}

public class RootDseInfo
{
    public long HighestCommittedUsn { get; set; }
    public string DefaultNamingContext { get; set; }
}
