/*
 * Discovery snapshot of one Entra ID user: identity, mail fields, usage location, and Exchange,
 * archive and OneDrive licence flags.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data.Discovery
{
    public class EntraIdUserDetails
    {
        public string ObjectId { get; set; }
        public bool IsDeleted { get; set; } = false;
        public string UserPrincipalName { get; set; }
        public string DisplayName { get; set; }
        public string Mail { get; set; }
        public string MailNickname { get; set; }
        public string UsageLocation { get; set; }
        public bool HasExchangeLicence { get; set; }
        public bool HasExchangeArchiveLicence { get; set; }
        public bool HasOneDriveLicence { get; set; }
        /// <summary>
        /// Get-only and set at construction, so it records when this object was created.
        /// </summary>
        public DateTime DateTimeUtc { get; } = DateTime.UtcNow;
    }
}
