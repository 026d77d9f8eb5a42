/*
 * Holds lists of directory types, attributes and agents, where two of the properties are aliases
 * over the same backing data rather than separate lists.
 */
using WelbeRia.PowerSyncPro.Agents.Dto;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.DirectorySchema.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.DirectoriesConfig
{
    public class DirectoriesViewModel
    {
        public IReadOnlyList<DirectoryTypeDto> DirectoryTypes { get; set; }
        public IReadOnlyList<AttributeDto> AttributeDtos { get; set; }
        public IReadOnlyList<AgentDto> RemoteAgents { get; set; }
        /// <summary>
        /// Alias of AttributeDtos: reading or writing either name touches the same stored list, so
        /// setting one replaces the other.
        /// </summary>
        public IReadOnlyList<AttributeDto> Attributes { get => AttributeDtos; set => AttributeDtos = value; }

        /// <summary>
        /// Aliases RemoteAgents in the same way as Attributes.
        /// </summary>
        public IReadOnlyList<AgentDto> Agents { get => RemoteAgents; set => RemoteAgents = value; }
    }
}
