/*
 * Supplies the what-if page with the directories and sync profiles to choose from, plus the IDs
 * picked. WhatIfObjectViewModel wraps one what-if object.
 */
using WelbeRia.PowerSyncPro.WhatIf.Dto;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.WhatIf
{
    public class WhatIfViewModel
    {
        public IReadOnlyCollection<DirectoryDto> Directories { get; set; }
        public IReadOnlyCollection<SyncProfileDto> SyncProfiles { get; set; }
        /// <summary>
        /// Both IDs are nullable and stay null until assigned.
        /// </summary>
        public int? DirectoryId { get; set; }
        public int? SyncProfileId { get; set; }
    }

    public class WhatIfObjectViewModel
    {
        public WhatIfObjectDto FullObject { get; set; }
    }
}
