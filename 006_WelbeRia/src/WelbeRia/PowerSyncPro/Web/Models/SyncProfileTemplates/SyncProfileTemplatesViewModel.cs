/*
 * Supplies lookup lists and the selected template for the sync profile template pages, a subset of
 * the edit model's lists. Directories and SimpleExpressionTemplates are aliases of DirectoryTypes
 * and RewriteProfiles; every other property is plain storage.
 */
using WelbeRia.PowerSyncPro.SyncProfileTemplates.Dto;
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;

namespace WelbeRia.PowerSyncPro.Web.Models.SyncProfileTemplates
{
    public class SyncProfileTemplatesViewModel
    {
        public IReadOnlyList<DirectoryTypeDto> DirectoryTypes { get; set; }
        
        public IReadOnlyList<ObjectTypeDto> ObjectTypes { get; set; }
        
        public IReadOnlyList<SyncActionDto> SyncActions { get; set; }
        
        public IReadOnlyList<MatchObjectTypeDto> MatchObjectTypes { get; set; }
        
        public IReadOnlyList<SimpleExpressionDto> RewriteProfiles { get; set; }
        public IReadOnlyList<SyncProfileDto> SyncProfiles { get; set; }

        public IReadOnlyList<DirectoryTypeDto> Directories { get => DirectoryTypes; set => DirectoryTypes = value; }

        public IReadOnlyList<SimpleExpressionDto> SimpleExpressionTemplates { get => RewriteProfiles; set => RewriteProfiles = value; }

        /// <summary>
        /// Has no default, so it stays null until the caller assigns it, even when the lists are
        /// filled.
        /// </summary>
        public CreateOrEditSyncTemplateDto SyncProfileTemplate { get; set; }
    }
}
