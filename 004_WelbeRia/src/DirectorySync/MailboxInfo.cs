/*
 * Carries the identity, deletion state and region of one mailbox. Its text fields start as empty
 * strings rather than null.
 */
namespace DirectorySync
{
    public class MailboxInfo
    {
        public string ObjectId { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string ExchangeGuid { get; set; } = string.Empty;

        public string ArchiveGuid { get; set; } = string.Empty;

        public bool IsInActiveMailbox { get; set; } = false;


        public bool IsSoftDeletedByRemove { get; set; } = false;

        public bool IsSoftDeletedByDisable { get; set; } = false;

        public DateTime? DiscoveredDeletedDateTimeUtc { get; set; } = null;

        public DateTime DiscoveredDateTimeUtc { get; set; } = DateTime.MinValue;

        public string MailBoxRegion { get; set; } = string.Empty;

        public string RecipientTypeDetails { get; set; } = string.Empty;

        /// <summary>
        /// Only the two soft-deletion flags feed this value; IsInActiveMailbox is not consulted.
        /// </summary>
        public bool IsDeletedOrInactive => IsSoftDeletedByRemove || IsSoftDeletedByDisable;

        public string? UsageLocation { get; set; } = null;
    }
}
