/*
 * Carries the role and tenant lists for the user list page; both stay null until assigned.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.MultiTenancy.Dto;
using WelbeRia.PowerSyncPro.Roles.Dto;

namespace WelbeRia.PowerSyncPro.Web.Models.Users
{
    public class UserListViewModel
    {
        public IReadOnlyList<RoleDto> Roles { get; set; }
        
        public IReadOnlyList<TenantDto> Tenants { get; set; }
    }
}
