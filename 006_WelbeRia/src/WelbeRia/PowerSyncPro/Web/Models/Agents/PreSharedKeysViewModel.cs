/*
 * Carries a create-permission name and a PagePermission for a pre-shared-keys page, all assigned
 * by the caller.
 */
using WelbeRia.PowerSyncPro.Authorization;
namespace WelbeRia.PowerSyncPro.Web.Models.Agents
{
    public class PreSharedKeysViewModel
    {
        public PreSharedKeysViewModel()
        {
        }

        public string CreatePermissionName { get; set; }
        public PagePermission Permissions { get; set; }
    }
}
