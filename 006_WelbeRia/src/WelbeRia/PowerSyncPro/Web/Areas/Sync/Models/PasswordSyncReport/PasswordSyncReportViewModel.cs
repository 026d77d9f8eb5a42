/*
 * Holds agent lists and severity lists. The IReadOnlyList properties start null, while each List
 * property starts empty.
 */
using WelbeRia.PowerSyncPro.Agents.Dto;
using WelbeRia.PowerSyncPro.Logging.Dtos;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.PasswordSyncReport
{
    public class PasswordSyncReportViewModel
    {
        public IReadOnlyList<AgentDto> PasswordAgents { get; set; }
        public IReadOnlyList<AgentDto> SyncAgents { get; set; }

        public IReadOnlyList<ServerityDto> Serverities { get; set; }
        /// <summary>
        /// Separate from Serverities, since no alias links them, so setting one leaves the other
        /// unchanged.
        /// </summary>
        public List<ServerityDto> ServerityList { get; set; } = new();

        public List<AgentDto> Clients { get; set; } = new();

        /// <summary>
        /// Typed as a list of AgentDto, the same element type as Clients.
        /// </summary>
        public List<AgentDto> Profiles { get; set; } = new();
    }
}
