/*
 * Each execution points the page at a shared layout path and stores "MigrationMenu" under AreaMenu
 * in ViewBag, then completes without awaiting anything.
 */
using WelbeRia.PowerSyncPro.Web.Views;

namespace SyncProfileTemplateViews
{
    internal sealed class ViewStartPage : PowerSyncProRazorPage<object>
    {
        public override Task ExecuteAsync()
        {
            Layout = "~/Views/Shared/Layout/_Layout.cshtml";
            ViewBag.AreaMenu = "MigrationMenu";
            return Task.CompletedTask;
        }
    }
}
