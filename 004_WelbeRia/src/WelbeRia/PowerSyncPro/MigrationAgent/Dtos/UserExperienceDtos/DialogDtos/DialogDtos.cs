/*
 * Defines the localized text for each agent dialog, with one nullable LocalizedStringDto per
 * label, button or message. Each dialog derives from ReadOnlyDialogDtoBase, which adds a window
 * title and a main message to the title and key of DialogDtoBase.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos.StringDtos;

namespace WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos.DialogDtos
{
    /// <summary>
    /// Text for the dialog that collects and caches a user's credentials, including titles and
    /// messages for bad input or a failed cache.
    /// </summary>
    public class CacheCredentialsDialogDto : ReadOnlyDialogDtoBase
    {
        public LocalizedStringDto? UsernameLabel { get; set; }
        public LocalizedStringDto? PasswordLabel { get; set; }
        public LocalizedStringDto? SaveButton { get; set; }
        public LocalizedStringDto? CancelButton { get; set; }
        public LocalizedStringDto? Logo { get; set; }
        public LocalizedStringDto? LoginText { get; set; }
        public LocalizedStringDto? UsernamePlaceholder { get; set; }
        public LocalizedStringDto? InvalidInputMessage { get; set; }
        public LocalizedStringDto? InvalidInputTitle { get; set; }
        public LocalizedStringDto? CredentialCacheFailureTitle { get; set; }
        public LocalizedStringDto? CredentialCacheFailureMessage { get; set; }
    }

    public class DialogDtoBase
    {
        /// <summary>
        /// Title with spaces removed, so "Migration Available" becomes "MigrationAvailable". Other
        /// whitespace stays, and a null Title throws NullReferenceException.
        /// </summary>
        public string Key => Title.Replace(" ", "");
        public string Title { get; set; }
    }

    /// <summary>
    /// Text for offering a migration, with a start button and a fixed set of snooze choices from
    /// five minutes to one week.
    /// </summary>
    public class MigrationAvailableDialogDto : ReadOnlyDialogDtoBase
    {
        public LocalizedStringDto? StartButton { get; set; }
        public LocalizedStringDto? SnoozeLabel { get; set; }
        public LocalizedStringDto? SnoozeButton { get; set; }
        public LocalizedStringDto? Snooze5Minutes { get; set; }
        public LocalizedStringDto? Snooze15Minutes { get; set; }
        public LocalizedStringDto? Snooze30Minutes { get; set; }
        public LocalizedStringDto? Snooze1Hour { get; set; }
        public LocalizedStringDto? Snooze4Hours { get; set; }
        public LocalizedStringDto? Snooze1Day { get; set; }
        public LocalizedStringDto? Snooze1Week { get; set; }
    }

    public class MigrationCompleteDialogDto : ReadOnlyDialogDtoBase
    {
        public LocalizedStringDto? OKButton { get; set; }
    }

    /// <summary>
    /// Needs only the inherited window title and main message.
    /// </summary>
    public class MigrationInProgressDialogDto : ReadOnlyDialogDtoBase
    {
    }

    public class MigrationStartingDialogDto : ReadOnlyDialogDtoBase
    {
        public LocalizedStringDto? YesButton { get; set; }
        public LocalizedStringDto? NoButton { get; set; }
    }

    public class ReadOnlyDialogDtoBase : DialogDtoBase
    {
        public LocalizedStringDto? WindowTitle { get; set; }
        public LocalizedStringDto? MainMessage { get; set; }
    }

    public class ServiceUnavailableDialogDto : ReadOnlyDialogDtoBase
    {
        public LocalizedStringDto? OKButton { get; set; }
    }
}
