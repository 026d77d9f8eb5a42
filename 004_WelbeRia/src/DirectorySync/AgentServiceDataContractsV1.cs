using WelbeRia.PowerSyncPro.Agents;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DirectorySync
{
    /// <summary>
    /// Base class for agent details reported to the service
    /// </summary>
    public abstract class AgentInfoBase
    {
        /// <summary>
        /// Computer name as reported to the service by the agent
        /// </summary>
        public string ComputerName { get; set; }
        /// <summary>
        /// Domain name as reported to the service by the agent
        /// </summary>
        public string Domain { get; set; }
        /// <summary>
        /// Type of agent as reported to the service by the agent
        /// </summary>
        public AgentType AgentType { get; set; }
        /// <summary>
        /// Version as reported to the service by the agent
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// OSVersion as reported to the service by the agent
        /// </summary>
        public string OSVersion { get; set; }
    }

    /// <summary>
    /// Agent details without additional data
    /// </summary>
    public class AgentInfo2 : AgentInfoBase
    {

    }

    /// <summary>
    /// Agent details with the SIDs of the logged on users
    /// </summary>
    public class LoggedOnUserInfo : AgentInfoBase
    {
        /// <summary>
        /// The SIDs of the logged on users
        /// </summary>
        public List<string> UserSids { get; set; }
    }
}
