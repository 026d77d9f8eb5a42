/*
 * Groups the localized text for each migration dialog as typed properties and lets callers fetch
 * one of them by its type.
 */
namespace DirectorySync
{
    using System.Reflection;

    public class MigrationDialogs : LocalizedStringsBase
    {
        public LocalizedText QrCodeUrl { get; set; }

        public LoginForm CacheCredentialsDialog { get; set; }

        public SnoozeForm MigrationAvailableDialog { get; set; }

        public AlertForm MigrationCompleteDialog { get; set; }

        public PlainMessageForm MigrationInProgressDialog { get; set; }

        public ConfirmForm MigrationStartingDialog { get; set; }

        public InfoDialog ServiceUnavailableDialog { get; set; }

        public LegalNotice LegalNoticeValues { get; set; }

        /// <summary>
        /// Finds the single public property whose declared type is exactly TDialog. Single throws
        /// when no property or more than one has that type, and an unset property yields null.
        /// </summary>
        public TDialog? GetDialog<TDialog>()
            where TDialog : class
        {
            PropertyInfo[] properties = GetType().GetProperties();
            return properties.Single(p => p.PropertyType == typeof(TDialog)).GetValue(this) as TDialog;
        }
    }
}
