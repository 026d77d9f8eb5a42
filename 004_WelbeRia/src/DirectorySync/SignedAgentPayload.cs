using System;
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Agents;

namespace DirectorySync
{
    /// <summary>
    /// A signed payload sent for an agent
    /// </summary>
    public class SignedAgentPayload : ICredentialHash
    {
        /// <summary>
        /// The payload as a base64 string
        /// </summary>
        public string Payload { get; set; }
        /// <summary>
        /// The signature as a base64 string
        /// </summary>
        public string Signature { get; set; }
        /// <summary>
        /// The thumbprint used to sign the payload
        /// </summary>
        public string Thumbprint { get; set; }
        /// <summary>
        /// Computer name as reported by the agent
        /// </summary>
        public string ComputerName { get; set; }
        /// <summary>
        /// Domain name as reported by the agent
        /// </summary>
        public string Domain { get; set; }
        /// <summary>
        /// Type of agent as reported by the agent
        /// </summary>
        public AgentType AgentType { get; set; }

        /// <summary>
        /// The payload as raw bytes
        /// </summary>
        [JsonIgnore] public byte[] PasswordHash { get { return Payload == null ? null : Convert.FromBase64String(Payload); } set { Payload = value == null ? null : Convert.ToBase64String(value); } }
        /// <summary>
        /// The signature as raw bytes
        /// </summary>
        [JsonIgnore] public byte[] PasswordSalt { get { return Signature == null ? null : Convert.FromBase64String(Signature); } set { Signature = value == null ? null : Convert.ToBase64String(value); } }
    }
}
