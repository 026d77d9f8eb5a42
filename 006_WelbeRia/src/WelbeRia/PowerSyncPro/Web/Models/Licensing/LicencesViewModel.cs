/*
 * Carries tenant DTOs for a licences view; null until the caller assigns them.
 */
using WelbeRia.PowerSyncPro.MultiTenancy.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Models.Licensing;

public class LicencesViewModel
{
    public LicencesViewModel()
    {
    }

    public IReadOnlyList<TenantDto> Tenants { get; set; }
}
