/*
 * Carries the filter options and preselected filter values for an agent list view; the empty
 * constructor sets nothing, so every list stays null until the caller assigns it.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;

namespace WelbeRia.PowerSyncPro.Web.Models.Agents
{
    public class AgentsViewModel
    {
        public AgentsViewModel()
        {
        }

        public List<string> Machines { get; set; }
        /// <summary>
        /// Versions has an internal setter, so only code in the same assembly can assign it.
        /// </summary>
        public List<string> Versions { get; internal set; }
        public Dictionary<int, string> Domains { get; set; }
        public bool IsForSyncAgents { get; set; }
        public List<string> AgentTypes { get; set; }

        public List<string> OperatingSystems { get; set; }

        public List<string> Directories { get; set; }

        public bool ShowDirectoryFilter { get; set; }

        public List<string> SelectedTargetSystems { get; set; }

        public List<string> SelectedStates { get; set; }

        public List<string> SelectedTypes { get; set; }
    }
}
