/*
 * View models for the sync profile pages: match rule editing, profile lists with their lookup
 * data, and the source and target container trees. Several properties are aliases that read and
 * write another property, so setting either name changes both. The two container models turn a
 * flat container list into a compact JSON array string. They first decide whether a synthetic root
 * node named after the directory is needed, then pass the root id and its child count to
 * NodeBuilder, which adds the container nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelbeRia.PowerSyncPro.ComplexFunctions.Dto;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.DirectorySchema.Dto;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;
using WelbeRia.PowerSyncPro.SyncProfileTemplates.Dto;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyncProfileTemplateViews;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SyncProfiles
{
    public class MatchRuleEditModel
    {
        public MatchRuleEditModel()
        {
        }

        public CreateOrEditMatchRuleDto MatchRule { get; set; }
        public IReadOnlyList<AttributeDto> SourceAttributes { get; set; }
        public IReadOnlyList<AttributeDto> TargetAttributes { get; set; }
        public IReadOnlyList<ComplexFunctionDto> ComplexFunctions { get; set; }
        /// <summary>
        /// Alias of SourceAttributes; both names share one value.
        /// </summary>
        public IReadOnlyList<AttributeDto> Attributes { get => SourceAttributes; set => SourceAttributes = value; }

        /// <summary>
        /// Alias of TargetAttributes; both names share one value.
        /// </summary>
        public IReadOnlyList<AttributeDto> AttributesInMatchObject { get => TargetAttributes; set => TargetAttributes = value; }

        /// <summary>Takes the match rule being edited into the model.</summary>

        public void MapTo(CreateOrEditMatchRuleDto matchRule)
        {
            MatchRule = matchRule;
        }
    }


    public class MatchRulesViewModel
    {
        public MatchRulesViewModel()
        {
        }

        public IReadOnlyList<SyncProfileDto> SyncProfiles { get; set; }
    }

    public class SyncProfileViewModel
    {
        public SyncProfileViewModel()
        {
        }

        public IReadOnlyList<SyncProfileDto> SyncProfiles { get; set; }
        public IReadOnlyList<DirectoryDto> Directorys { get; set; }
        public IReadOnlyList<ObjectTypeDto> ObjectTypes { get; set; }
        public IReadOnlyList<SyncActionDto> SyncActions { get; set; }
        public IReadOnlyList<MatchObjectTypeDto> MatchObjectTypes { get; set; }
        public IReadOnlyList<SimpleExpressionDto> RewriteProfiles { get; set; }
        public IReadOnlyList<SyncProfileTemplateDto> Templates { get; set; }
        /// <summary>
        /// Alias of Directorys; both names share one value.
        /// </summary>
        public IReadOnlyList<DirectoryDto> Directories { get => Directorys; set => Directorys = value; }

        public IReadOnlyList<SyncProfileDto> SyncProfileTemplates { get; set; }

        /// <summary>
        /// Read-only alias of SyncProfileTemplates, so it cannot be set under this name.
        /// </summary>
        public IReadOnlyList<SyncProfileDto> Profiles => SyncProfileTemplates;

        /// <summary>
        /// Alias of RewriteProfiles; both names share one value.
        /// </summary>
        public IReadOnlyList<SimpleExpressionDto> AssignExpressions { get => RewriteProfiles; set => RewriteProfiles = value; }

        /// <summary>
        /// Alias of Templates; both names share one value.
        /// </summary>
        public IReadOnlyList<SyncProfileTemplateDto> SyncProfileTemplates2 { get => Templates; set => Templates = value; }
    }

    public class SyncSourceContainersModel
    {
        public SyncSourceContainersModel()
        {
        }

        public string SyncSourceContainersJSON { get; set; }

        public int? SyncProfileId { get; set; }

        /// <summary>
        /// The containers list must not be null, because it is enumerated several times before
        /// NodeBuilder is called.
        /// </summary>
        public void SetContainersJson(IReadOnlyList<SyncSourceContainerDto> containers, string directoryName)
        {
            // ToDictionary throws on a duplicate key, so every container Id must be unique.
            var dictionary = containers.ToDictionary(c => c.Id, c => c);
            var children = new JArray();
            var isRoot = false;

            int? rootId = null;
            var rootCount = 0;
            // A container with a null parent id is top level. When there are two or more, one
            // synthetic root node named after the directory is added first, and isRoot is passed
            // on to NodeBuilder.
            if (containers.Count(c => c.SyncSourceContainerId == null) > 1)
            {
                children.Add(NodeBuilder.CreateRootNode(directoryName));
                isRoot = true;
            }
            else
            {
                // With exactly one top-level container its id becomes rootId; with none, rootId
                // stays null.
                var rootNode = containers.FirstOrDefault(c => c.SyncSourceContainerId == null);
                rootId = rootNode?.Id;

                // Counts the root's direct children: for root id 1 with two containers whose
                // parent is 1, rootCount is 2. With no top-level container, rootId is null and the
                // count is zero.
                rootCount = containers.Count(c => c.SyncSourceContainerId == rootId);
            }


            NodeBuilder.AddSourceContainerNodes(containers, dictionary, children, isRoot, rootId, rootCount);

            // Serialised without indentation; SourceContainerTreeJson exposes the same string.
            SyncSourceContainersJSON = children.ToString(Formatting.None);
        }
        public string SourceContainerTreeJson => SyncSourceContainersJSON;
    }

    public class SyncTargetContainersModel
    {
        public SyncTargetContainersModel()
        {
        }

        public string SyncTargetContainersJSON { get; set; }

        public int? SyncProfileId { get; set; }

        /// <summary>
        /// Uses the same root decision as the source model, but builds no id dictionary and passes
        /// the profile being edited on to NodeBuilder.
        /// </summary>
        public void SetContainersJson(IReadOnlyList<SyncTargetContainerDto> containers, SyncProfileForEditDto syncProfile,
            string directoryName)
        {
            var children = new JArray();
            var isRoot = false;

            int? rootId = null;
            var rootCount = 0;
            if (containers.Count(c => c.SyncTargetContainerId == null) > 1)
            {
                children.Add(NodeBuilder.CreateRootNode(directoryName));
                isRoot = true;
            }
            else
            {
                var rootNode = containers.FirstOrDefault(c => c.SyncTargetContainerId == null);
                rootId = rootNode?.Id;

                rootCount = containers.Count(c => c.SyncTargetContainerId == rootId);
            }


            // The argument order differs from AddSourceContainerNodes: children comes first and
            // rootCount comes before rootId.
            NodeBuilder.AddTargetContainerNodes(children, containers, isRoot, rootCount, rootId, syncProfile);

            SyncTargetContainersJSON = children.ToString(Formatting.None);
        }
    }
}
