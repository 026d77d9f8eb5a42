/*
 * Holds one directory's edit and view data together with its list of agents.
 */
namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.DirectoriesConfig
{
    public class ViewDirectoryViewModel
    {
        public ViewDirectoryViewModel() {}

        public WelbeRia.PowerSyncPro.DirectoryConfig.Dto.DirectoryEditViewDto Directory { get; set; }
        public IReadOnlyList<WelbeRia.PowerSyncPro.Agents.Dto.AgentDto> RemoteAgents { get; set; }
        /// <summary>
        /// Agents is only another name for RemoteAgents, so both always point to the same list.
        /// </summary>
        public IReadOnlyList<WelbeRia.PowerSyncPro.Agents.Dto.AgentDto> Agents { get => RemoteAgents; set => RemoteAgents = value; }
    }
}
