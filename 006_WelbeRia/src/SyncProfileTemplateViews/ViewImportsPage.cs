/*
 * Runs as a page whose execution does nothing and returns an already-completed task.
 */
using WelbeRia.PowerSyncPro.Web.Views;

namespace SyncProfileTemplateViews
{
    internal sealed class ViewImportsPage : PowerSyncProRazorPage<object>
    {
        public override Task ExecuteAsync()
        {
            return Task.CompletedTask;
        }
    }
}
