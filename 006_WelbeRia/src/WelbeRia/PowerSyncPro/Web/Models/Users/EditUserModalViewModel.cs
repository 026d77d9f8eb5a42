/*
 * Holds a user plus the role and tenant lists for the edit user modal.
 */
using System.Collections.Generic;
using System.Linq;
using WelbeRia.PowerSyncPro.MultiTenancy.Dto;
using WelbeRia.PowerSyncPro.Roles.Dto;
using WelbeRia.PowerSyncPro.Users.Dto;

namespace WelbeRia.PowerSyncPro.Web.Models.Users
{
    public class EditUserModalViewModel
    {
        public UserDto User { get; set; }
        
        public IReadOnlyList<RoleDto> Roles { get; set; }
        
        public IReadOnlyList<TenantDto> Tenants { get; set; }
        
        public bool UserIsInRole(RoleDto role)
        {
            // A role counts only if its normalized name is in RoleNames and its TenantId equals
            // the user's; a null User throws.
            return User.RoleNames != null && User.RoleNames.Any(r => r == role.NormalizedName && role.TenantId == User.TenantId);
        }
    }
}
