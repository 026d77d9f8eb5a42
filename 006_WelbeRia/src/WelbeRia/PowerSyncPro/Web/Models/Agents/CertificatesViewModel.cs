/*
 * Carries a create-permission name and two separate PagePermission values for a certificates page,
 * all assigned by the caller.
 */
using WelbeRia.PowerSyncPro.Authorization;
namespace WelbeRia.PowerSyncPro.Web.Models.Agents
{
    public class CertificatesViewModel
    {
        public CertificatesViewModel()
        {
        }

        public string CreatePermissionName { get; set; }
        public PagePermission PagePermissions { get; set; }

        public PagePermission Permission { get; set; }
    }
}
