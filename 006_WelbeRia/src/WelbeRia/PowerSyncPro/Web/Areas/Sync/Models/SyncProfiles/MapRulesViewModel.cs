/*
 * Lists sync profiles and rewrite profiles for the map rules view.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SyncProfiles
{
    public class MapRulesViewModel
    {
        public IReadOnlyList<SyncProfileDto> SyncProfiles { get; set; }
        public IReadOnlyList<SimpleExpressionDto> RewriteProfiles { get; set; }
        /// <summary>
        /// This is an alias of RewriteProfiles, so both names share one list.
        /// </summary>
        public IReadOnlyList<SimpleExpressionDto> SimpleExpressions { get => RewriteProfiles; set => RewriteProfiles = value; }
    }
}
