/*
 * Mutable header with a thumbprint, computer name, domain, command correlation id and an AgentType
 * that may stay unset.
 */
using WelbeRia.PowerSyncPro.Agents;

namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public class RemoteAgentHeaderMessage
    {
        public string Thumbprint { get; set; }
        public string ComputerName { get; set; }
        public string Domain { get; set; }
        public string CommandCorrelationId { get; set; }
        public AgentType? AgentType { get; set; }
    }
}
