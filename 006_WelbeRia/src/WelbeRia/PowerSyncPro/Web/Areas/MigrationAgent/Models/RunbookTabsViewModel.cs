/*
 * Wraps a runbook record with options and view-only, completed and edit flags, and derives an id
 * prefix from the runbook and the view-only flag.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class RunbookTabsViewModel
    {
        public CreateOrEditRunbookDto Runbook { get; set; }

        public bool IsViewOnly { get; set; }

        /// <summary>
        /// A null Runbook gives an empty prefix; otherwise IsViewOnly true gives "view-" and false
        /// gives "edit-", and IsEdit plays no part.
        /// </summary>
        public string IdPrefix => Runbook != null
            ? IsViewOnly ? "view-" : "edit-"
            : "";
        public RunbookOptionsAndSettingsDto OptionsAndSettings { get; set; }

        public bool RunbookIsCompleted { get; set; }

        public bool IsEdit { get; set; }
    }
}
