/*
 * Declares a class with no members, so it carries no data.
 */
namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs
{
    public class JobQueueViewModel
    {
    }
}
