using System;
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Agents;

namespace DirectorySync
{
    /// <summary>
    /// A message for a step of an agent, with a signed payload
    /// </summary>
    public class AgentStepMessage : ICredentialHash
    {
        /// <summary>
        /// The current step
        /// </summary>
        public Stage Step { get; set; }
        /// <summary>
        /// The payload as a base64 string
        /// </summary>
        public string Payload { get; set; }
        /// <summary>
        /// A message text
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// The signature as a base64 string
        /// </summary>
        public string Signature { get; set; }
        /// <summary>
        /// The Version of the agent making the request
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// The domain of the computer
        /// </summary>
        public string Domain { get; set; }
        /// <summary>
        /// The machine name reported by the agent
        /// </summary>
        public string MachineName { get; set; }
        /// <summary>
        /// The agent type, if known
        /// </summary>
        public AgentType? AgentType { get; set; }

        /// <summary>
        /// The payload as raw bytes
        /// </summary>
        [JsonIgnore] public byte[] PasswordHash { get { return Payload == null ? null : Convert.FromBase64String(Payload); } set { Payload = value == null ? null : Convert.ToBase64String(value); } }
        /// <summary>
        /// The signature as raw bytes
        /// </summary>
        [JsonIgnore] public byte[] PasswordSalt { get { return Signature == null ? null : Convert.FromBase64String(Signature); } set { Signature = value == null ? null : Convert.ToBase64String(value); } }
    }

    /// <summary>
    /// Options for joining a machine to a domain
    /// </summary>
    public class DomainJoinOptions
    {
        /// <summary>
        /// Whether an existing computer account may be reused
        /// </summary>
        public bool AllowAccountReuse { get; set; }
        /// <summary>
        /// The domain to join
        /// </summary>
        public string Domain { get; set; }
        /// <summary>
        /// The machine name
        /// </summary>
        public string MachineName { get; set; }
        /// <summary>
        /// The organizational unit for the computer account
        /// </summary>
        public string OrgUnit { get; set; }
    }
}
