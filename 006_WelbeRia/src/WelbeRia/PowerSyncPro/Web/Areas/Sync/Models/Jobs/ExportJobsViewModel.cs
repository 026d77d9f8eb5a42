/*
 * Holds sync profile collections, a staging-mode flag and a folder path string.
 */
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.Jobs
{
    public class ExportJobsViewModel
    {
        /// <summary>
        /// Starts null; Profiles is a separate list that starts empty, and the two are not linked.
        /// </summary>
        public IReadOnlyList<SyncProfileDto> SyncProfiles { get; set; }

        public bool IsStagingMode { get; set; }
        public List<SyncProfileDto> Profiles { get; set; } = new();

        public string BackupRecycleBinFolder { get; set; }
    }
}
