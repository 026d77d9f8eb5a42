/*
 * Holds one sync profile list, initialized empty so it is not null by default.
 */
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs
{
    public class SyncJobsViewModel
    {
        public List<SyncProfileDto> SyncProfiles { get; set; } = new();
    }
}
