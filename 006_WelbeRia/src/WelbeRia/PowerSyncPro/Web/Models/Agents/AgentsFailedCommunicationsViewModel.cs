/*
 * Carries lookup data for a failed-communications agent view: domain names, a directory dictionary
 * keyed by integer, and a list of directory DTOs.
 */
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Models.Agents
{
    public class AgentsFailedCommunicationsViewModel
    {
        public AgentsFailedCommunicationsViewModel()
        { 
        }

        public IReadOnlyList<string> DomainNames { get; set; }
        public Dictionary<int, string> Directories { get; set; }

        public IReadOnlyList<DirectoryDto> DirectoriesList { get; set; }
    }
}
