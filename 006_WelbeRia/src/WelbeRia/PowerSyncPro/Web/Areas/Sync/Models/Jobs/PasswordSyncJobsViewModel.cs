/*
 * Holds a sync profile list, a staging-mode flag and a common settings DTO.
 */
using WelbeRia.PowerSyncPro.RegistrySettings;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs
{
    public class PasswordSyncJobsViewModel
    {
        /// <summary>
        /// Starts empty, while CommonSettingsDto starts null.
        /// </summary>
        public List<SyncProfileDto> SyncProfiles { get; set; } = new();
        public bool IsStagingMode { get; set; }
        public CommonSettingsDto CommonSettingsDto { get; set; }
    }
}
