/*
 * Builds the JSON tree of target containers for a sync profile view. SetContainersJson chooses
 * between two layouts: a flat list under a synthetic directory root, or a tree rooted at the
 * single top-level container. It then hands the containers to NodeBuilder and stores the compact
 * result string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyncProfileTemplateViews;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class TargetContainersModel
    {
        /// <summary>
        /// JSON of containers that can be used in sync profile for target
        /// </summary>
        public string SyncTargetContainersJSON { get; set; }

        public void SetContainersJson(IReadOnlyList<SyncTargetContainerDto> containers, string directoryName)
        {
            JArray json = new();
            var isFlatList = false;
            int? selectedContainerId = null;
            int containersWithoutHierarchyCount = 0;

            // Example: two parentless containers select flat mode under a root node named
            // directoryName. One root with Id 1 and two children gives selectedContainerId 1 and a
            // count of 2. No parentless container leaves the id null and the count 0.
            if (containers.Count(c => c.ParentId == null) > 1)
            {
                isFlatList = true;
                json.Add(NodeBuilder.CreateRootNode(directoryName));
            }
            else
            {
                var selectedContainer = containers.FirstOrDefault(c => c.ParentId == null);
                selectedContainerId = selectedContainer?.Id;

                containersWithoutHierarchyCount = containers.Count(c => c.ParentId == selectedContainerId);
            }

            NodeBuilder.AddTargetContainerNodes(json, containers, isFlatList, containersWithoutHierarchyCount, selectedContainerId, null);

            SyncTargetContainersJSON = json.ToString(Formatting.None);
        }

        public int? SyncProfileId { get; set; }
    }
}
