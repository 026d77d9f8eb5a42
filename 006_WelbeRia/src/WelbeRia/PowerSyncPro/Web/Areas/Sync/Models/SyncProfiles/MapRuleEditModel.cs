/*
 * Holds a map rule being created or edited with the rewrite profiles, complex functions and source
 * and target attribute lists offered for it. Four alias properties expose the same data under
 * other names.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.ComplexFunctions.Dto;
using WelbeRia.PowerSyncPro.DirectorySchema.Dto;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SyncProfiles
{
    public class MapRuleEditModel
    {
        public CreateOrEditMapRuleDto MapRule { get; set; }
        public IReadOnlyList<SimpleExpressionDto> RewriteProfiles { get; set; }
        public IReadOnlyList<ComplexFunctionDto> ComplexFunctions { get; set; }
        public IReadOnlyList<AttributeDto> SourceAttributes { get; set; }
        public IReadOnlyList<AttributeDto> TargetAttributes { get; set; }
        /// <summary>
        /// SyncMapRule and the three aliases below have no storage of their own, and each one
        /// forwards to a main property.
        /// </summary>
        public CreateOrEditMapRuleDto SyncMapRule { get => MapRule; set => MapRule = value; }

        public IReadOnlyList<SimpleExpressionDto> SimpleExpressions { get => RewriteProfiles; set => RewriteProfiles = value; }

        /// <summary>
        /// AttributesFormDirectory maps to SourceAttributes, and AttributesToDirectory maps to
        /// TargetAttributes.
        /// </summary>
        public IReadOnlyList<AttributeDto> AttributesFormDirectory { get => SourceAttributes; set => SourceAttributes = value; }

        public IReadOnlyList<AttributeDto> AttributesToDirectory { get => TargetAttributes; set => TargetAttributes = value; }
    }
}
