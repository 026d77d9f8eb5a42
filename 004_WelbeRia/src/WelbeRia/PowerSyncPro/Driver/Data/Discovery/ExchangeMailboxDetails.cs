/*
 * Discovery record of one Exchange mailbox: identity, GUIDs, region, recipient type, discovery
 * times and soft-delete state.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data.Discovery;

public class ExchangeMailboxDetails
{
    public bool IsInActiveMailbox { get; set; }
    public bool IsSoftDeletedByRemove { get; set; }
    public bool IsSoftDeletedByDisable { get; set; }
    public DateTime? DiscoveredDeletedDateTimeUtc { get; set; }
    public DateTime DiscoveredDateTimeUtc { get; set; }
    /// <summary>
    /// Computed rather than stored: true when either soft-delete flag is set.
    /// </summary>
    public bool IsDeleted => IsSoftDeletedByDisable || IsSoftDeletedByRemove;
    /// <summary>
    /// Unlike the other strings here, this one starts as null rather than empty.
    /// </summary>
    public string UsageLocation { get; set; }
    public string ObjectId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? ExchangeGuid { get; set; } = string.Empty;
    public string? ArchiveGuid { get; set; } = string.Empty;
    public string MailBoxRegion { get; set; } = string.Empty;
    public string RecipientTypeDetails { get; set; } = string.Empty;
}
