/*
 * Gathers every lookup list, plus the template being created or edited, for the sync profile
 * template editor. Most properties are plain storage and stay null until assigned. The rest are
 * aliases that read and write another property, so a view can bind either name to the same list.
 */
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
        public IReadOnlyList<SyncProfileDto> SyncProfiles { get; set; }

        /// <summary>
        /// Alias of EnableOnCreateOptions; EnableOptionsAction below has its own storage and does
        /// not follow it.
        /// </summary>
        public IReadOnlyList<EnableOnCreateOptionDto> EnableOptions { get => EnableOnCreateOptions; set => EnableOnCreateOptions = value; }

        public IReadOnlyList<EnableOnCreateOptionDto> EnableOptionsAction { get; set; }

        public IReadOnlyList<DirectoryTypeDto> Directories { get => DirectoryTypes; set => DirectoryTypes = value; }

        /// <summary>
        /// DirectoryAttributes aliases the target list and SourceDirectoryAttributes the source
        /// list, so the two pairs must not be swapped.
        /// </summary>
        public IReadOnlyList<AttributeDto> DirectoryAttributes { get => TargetAttributes; set => TargetAttributes = value; }

        public IReadOnlyList<AttributeDto> SourceDirectoryAttributes { get => SourceAttributes; set => SourceAttributes = value; }

        /// <summary>
        /// These two lists are stored separately from the mapping and matching template lists
        /// above; filling one does not fill the other.
        /// </summary>
        public IReadOnlyList<ComplexExpressionTemplateDto> DirectorySourceComplexExpressionTemplates { get; set; }

        public IReadOnlyList<ComplexExpressionTemplateDto> DirectoryDestinationComplexExpressionTemplates { get; set; }

        /// <summary>
        /// Alias of RewriteProfiles; both are typed as simple expressions.
        /// </summary>
        public IReadOnlyList<SimpleExpressionDto> SimpleExpressionTemplates { get => RewriteProfiles; set => RewriteProfiles = value; }
    }
}
