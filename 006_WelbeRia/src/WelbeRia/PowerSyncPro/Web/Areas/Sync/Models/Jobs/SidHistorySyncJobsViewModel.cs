/*
 * Holds sync profiles and two flags; no property has an initializer, so the list starts null and
 * both flags start false.
 */
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs
{
    public class SidHistorySyncJobsViewModel
    {
        public IReadOnlyList<SyncProfileDto> SyncProfiles { get; set; }
        public bool IsStagingMode { get; set; }
        public bool ShowDeleteButton { get; set; }
    }
}
