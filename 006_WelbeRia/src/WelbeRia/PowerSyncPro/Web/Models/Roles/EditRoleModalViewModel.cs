/*
 * Carries the data for editing one role: AutoMapper copies the inherited fields from the edit
 * output, while Tenants has to be set separately.
 */
using System.Collections.Generic;
using Abp.AutoMapper;
using WelbeRia.PowerSyncPro.MultiTenancy.Dto;
using WelbeRia.PowerSyncPro.Roles.Dto;
using WelbeRia.PowerSyncPro.Web.Models.Common;

namespace WelbeRia.PowerSyncPro.Web.Models.Roles
{
    [AutoMapFrom(typeof(GetRoleForEditOutput))]
    public class EditRoleModalViewModel : GetRoleForEditOutput, IPermissionsEditViewModel
    {
        public IReadOnlyList<TenantDto> Tenants { get; set; }

        public bool HasPermission(PermissionDto permission)
        {
            // Throws if permission is null.
            return GrantedPermissionNames.Contains(permission.Name);
        }
    }
}
