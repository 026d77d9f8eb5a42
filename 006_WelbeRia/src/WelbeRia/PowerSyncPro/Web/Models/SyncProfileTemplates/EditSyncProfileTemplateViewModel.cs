using System.Collections.Generic;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.DirectorySchema.Dto;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using WelbeRia.PowerSyncPro.SyncProfileTemplates.Dto;

namespace WelbeRia.PowerSyncPro.Web.Models.SyncProfileTemplates
{
    public class EditSyncProfileTemplateViewModel
    {
        public IReadOnlyList<DirectoryTypeDto> DirectoryTypes { get; set; }

        public IReadOnlyList<ObjectTypeDto> ObjectTypes { get; set; }

        public IReadOnlyList<SyncActionDto> SyncActions { get; set; }

        public IReadOnlyList<MatchObjectTypeDto> MatchObjectTypes { get; set; }

        public CreateOrEditSyncTemplateDto SyncProfileTemplate { get; set; }

        public IReadOnlyList<EnableOnCreateOptionDto> EnableOnCreateOptions { get; set; }

        public IReadOnlyList<EnableOnUpdateOptionDto> EnableOnUpdateOptions { get; set; }

        public IReadOnlyList<AttributeDto> SourceAttributes { get; set; }

        public IReadOnlyList<AttributeDto> TargetAttributes { get; set; }

        public IReadOnlyList<ComplexExpressionTemplateDto> MappingComplexExpressionTemplates { get; set; }

        public IReadOnlyList<ComplexExpressionTemplateDto> MatchingComplexExpressionTemplates { get; set; }

        public IReadOnlyList<SimpleExpressionDto> RewriteProfiles { get; set; }
    }
}
