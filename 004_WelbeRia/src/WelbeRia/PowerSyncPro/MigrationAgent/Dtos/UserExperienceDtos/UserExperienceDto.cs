/*
 * Bundles the QR code text, the legal notice values and the localized strings for every dialog,
 * and keeps the culture key used as the last fallback.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos.DialogDtos;
using WelbeRia.PowerSyncPro.Agents.Dtos.UserExperienceDtos.DialogDtos;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos.StringDtos;

namespace WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos
{
    public class UserExperienceDto : UserExperienceDtoBase
    {
        public LocalizedStringDto? QrCodeUrl { get; set; }
        public CacheCredentialsDialogDto? CacheCredentialsDialog { get; set; }
        public MigrationAvailableDialogDto? MigrationAvailableDialog { get; set; }
        public MigrationCompleteDialogDto? MigrationCompleteDialog { get; set; }
        public MigrationInProgressDialogDto? MigrationInProgressDialog { get; set; }
        public MigrationStartingDialogDto? MigrationStartingDialog { get; set; }
        public ServiceUnavailableDialogDto? ServiceUnavailableDialog { get; set; }
        public LegalNoticeValuesDto? LegalNoticeValues { get; set; }

        /// <summary>
        /// Finds the single public property whose declared type is exactly TDialog and returns its
        /// value, or null if unset. Single throws when no property or more than one has that type,
        /// and nullable annotations do not change the property type.
        /// </summary>
        public TDialog GetDialog<TDialog>() where TDialog : class
        {
            return GetType().GetProperties().Single(d => d.PropertyType == typeof(TDialog)).GetValue(this) as TDialog;
        }
    }

    public class UserExperienceDtoBase
    {
        public static string DefaultCulture = "Default";
    }
}
