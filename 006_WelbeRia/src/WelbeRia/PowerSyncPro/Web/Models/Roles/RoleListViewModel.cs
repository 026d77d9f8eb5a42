/*
 * Holds the permission and tenant lists for the role list page; neither has a default, so each is
 * null until assigned.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.MultiTenancy.Dto;
using WelbeRia.PowerSyncPro.Roles.Dto;

namespace WelbeRia.PowerSyncPro.Web.Models.Roles
{
    public class RoleListViewModel
    {
        public IReadOnlyList<PermissionDto> Permissions { get; set; }
        
        public IReadOnlyList<TenantDto> Tenants { get; set; }
    }
}
