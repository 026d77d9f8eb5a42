/*
 * Carries a sync profile being edited together with the option lists, functions and attributes the
 * edit view needs. Several properties are aliases that read and write another property's storage,
 * so assigning either name changes both. ScopingFunctions, Filters, TargetFilteringExpressions,
 * MappingComplexFunctions, MatchingComplexFunctions and SourceAttributes each have their own
 * separate storage.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.ComplexFunctions.Dto;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.DirectorySchema.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SyncProfiles
{
    public class EditSyncProfileViewModel
    {
        public SyncProfileForEditDto SyncProfile { get; set; }
        public IReadOnlyList<EnableOnCreateOptionDto> EnableOnCreateOptions { get; set; }
        public IReadOnlyList<EnableOnUpdateOptionDto> EnableOnUpdateOptions { get; set; }
        public IReadOnlyList<ComplexFunctionDto> ComplexFunctions { get; set; }
        public IReadOnlyList<SyncActionDto> SyncActions { get; set; }
        public IReadOnlyList<AttributeDto> Attributes { get; set; }
        public IReadOnlyList<SyncSourceContainerDto> SourceContainers { get; set; }
        public IReadOnlyList<ComplexFunctionDto> MappingComplexFunctions { get; set; }
        public IReadOnlyList<ComplexFunctionDto> MatchingComplexFunctions { get; set; }
        public IReadOnlyList<AttributeDto> SourceAttributes { get; set; }
        /// <summary>
        /// This alias and DisableOptions below each share storage with one of the
        /// EnableOnCreateOptions and EnableOnUpdateOptions lists.
        /// </summary>
        public IReadOnlyList<EnableOnCreateOptionDto> EnableOptions { get => EnableOnCreateOptions; set => EnableOnCreateOptions = value; }

        public IReadOnlyList<EnableOnUpdateOptionDto> DisableOptions { get => EnableOnUpdateOptions; set => EnableOnUpdateOptions = value; }

        /// <summary>
        /// Reads and writes Attributes, not SourceAttributes.
        /// </summary>
        public IReadOnlyList<AttributeDto> DirectoryAttributes { get => Attributes; set => Attributes = value; }

        public IReadOnlyList<ComplexFunctionDto> ScopingFunctions { get; set; }

        /// <summary>
        /// Differs from ComplexFunctions only in letter case and shares its storage, so both names
        /// return the same list.
        /// </summary>
        public IReadOnlyList<ComplexFunctionDto> Complexfunctions { get => ComplexFunctions; set => ComplexFunctions = value; }

        public IReadOnlyList<ComplexFunctionDto> Filters { get; set; }

        public IReadOnlyList<AttributeDto> TargetFilteringExpressions { get; set; }
    }
}
