/*
 * Builds the JSON nodes for container tree views as a flat array, where each node names its parent
 * by id and "#" marks the top level. CreateRootNode gives an optional shared root with id "root".
 * The Add methods append one entry per source or target container to a caller-supplied JArray, and
 * each entry's "state" holds its "selected" and "opened" flags. Source containers take selection
 * from their own flags or an ancestor's IncludeAllChildren, while target containers are matched
 * against the edited profile's TargetContainerDN.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.SyncProfiles.Dto;
using Newtonsoft.Json.Linq;

namespace SyncProfileTemplateViews
{
    internal class NodeBuilder
    {
        /// <summary>
        /// The root is always opened; source and target nodes attach to it only when the Add
        /// methods are called with open set to true.
        /// </summary>
        internal static JObject CreateRootNode(string text)
        {
            JObject root = new JObject();
            root.Add("id", "root");
            root.Add("parent", "#");
            root.Add("text", text);
            root.Add("state", new JObject { { "opened", true } });
            return root;
        }

        /// <summary>
        /// With allChildren, the flag read is IncludeAllChildren, otherwise IsSelected. An
        /// unselected node walks up its ancestors, and the first ancestor with IncludeAllChildren
        /// selects it. For example, if container 5 has parent 2 and container 2 includes all
        /// children, both node 5 and its "(Include All Children)" node come out selected. Every
        /// ParentID on the chain must be a key in containers, or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private static JObject CreateSourceContainerState(SyncSourceContainerDto container, bool open, Dictionary<int, SyncSourceContainerDto> containers, bool allChildren = false)
        {
            bool selected = allChildren ? container.IncludeAllChildren : container.IsSelected;

            if (!selected)
            {
                while (container.ParentID.HasValue)
                {
                    container = containers[container.ParentID.Value];
                    if (container.IncludeAllChildren)
                    {
                        selected = true;
                        break;
                    }
                }
            }

            return new JObject { { "selected", selected }, { "opened", open } };
        }

        /// <summary>
        /// A null profile selects nothing. An exact DN match selects the container. When the
        /// profile's value contains no "OU=", it is compared with the container's Name instead, so
        /// a value of "Users" selects a container named "Users".
        /// </summary>
        private static bool IsTargetContainerSelected(SyncTargetContainerDto container, SyncProfileForEditDto syncProfile)
        {
            if (syncProfile == null)
            {
                return false;
            }

            if (container.TargetDN == syncProfile.TargetContainerDN)
            {
                return true;
            }

            if (syncProfile.TargetContainerDN != null && !syncProfile.TargetContainerDN.Contains("OU="))
            {
                return container.Name == syncProfile.TargetContainerDN;
            }

            return false;
        }

        /// <summary>
        /// A container with no parent attaches to "root" when open is true, otherwise to "#", where
        /// it starts opened. With open false and level 1, the nodes whose ParentID equals
        /// openParentId are also opened. Each container adds two nodes: itself, with its DN under
        /// data.path, and a closed "(Include All Children)" child whose id is "all-children-" plus
        /// the container's id.
        /// </summary>
        internal static void AddSourceContainerNodes(IReadOnlyCollection<SyncSourceContainerDto> children, Dictionary<int, SyncSourceContainerDto> containers, JArray json, bool open, int? openParentId, int level)
        {
            foreach (SyncSourceContainerDto x in children)
            {
                string parentId = x.ParentID == null ? (open ? "root" : "#") : "container-" + x.ParentID.Value.ToString();
                bool isOpen = parentId == "#";
                if (!isOpen && !open && level == 1)
                {
                    isOpen = x.ParentID == openParentId;
                }

                string id = "container-" + x.Id.ToString();

                json.Add(new JObject {
                    { "id", id },
                    { "parent", parentId },
                    { "text", x.Name },
                    { "state", CreateSourceContainerState(x, isOpen, containers) },
                    { "data", new JObject { { "path", x.DN } } }
                });
                json.Add(new JObject {
                    { "id", "all-children-" + id },
                    { "parent", id },
                    { "text", "(Include All Children)" },
                    { "state", CreateSourceContainerState(x, false, containers, true) }
                });
            }
        }

        /// <summary>
        /// Uses the same parent and opening rules as the source version, but with a different
        /// parameter order, json first. It adds one node per container, with the TargetDN string as
        /// data.
        /// </summary>
        internal static void AddTargetContainerNodes(JArray json, IReadOnlyList<SyncTargetContainerDto> children, bool open, int level, int? openParentId, SyncProfileForEditDto syncProfile)
        {
            foreach (SyncTargetContainerDto x in children)
            {
                string parentId = x.ParentID == null ? (open ? "root" : "#") : "container-" + x.ParentID.Value.ToString();
                bool isOpen = parentId == "#";
                if (!isOpen && !open && level == 1)
                {
                    isOpen = x.ParentID == openParentId;
                }

                json.Add(new JObject {
                    { "id", "container-" + x.Id.ToString() },
                    { "parent", parentId },
                    { "text", x.Name },
                    { "data", x.TargetDN },
                    { "state", new JObject { { "selected", IsTargetContainerSelected(x, syncProfile) }, { "opened", isOpen } } }
                });
            }
        }
    }
}
