using System;
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Agents;

namespace DirectorySync
{
    /// <summary>
    /// Registration data of an agent
    /// </summary>
    public class AgentRegistrationRequest
    {
        /// <summary>
        /// The agent id
        /// </summary>
        public Guid? AgentId {  get; set; }
        /// <summary>
        /// The domain of the computer
        /// </summary>
        public string Domain { get; set; }
        /// <summary>
        /// The machine name reported by the agent
        /// </summary>
        public string MachineName { get; set; }
        /// <summary>
        /// The step reported by the agent
        /// </summary>
        public Stage Step { get; set; }
        /// <summary>
        /// The agent type
        /// </summary>
        public AgentType AgentType {  get; set; }
        /// <summary>
        /// The certificate of the agent
        /// </summary>
        public byte[] Certificate { get; set; }
        /// <summary>
        /// The pre shared key if any - the tenant id for this is supplied below
        /// </summary>
        [JsonIgnore] public string PreSharedKey { get; set; }
        /// <summary>
        /// The id of the tenant the pre shared key is for
        /// </summary>
        [JsonIgnore] public int PreSharedKeyTenantId { get; set; }
        /// <summary>
        /// The agent version
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// The OS version of the agent
        /// </summary>
        public string OSVersion { get; set; }
    }
}
