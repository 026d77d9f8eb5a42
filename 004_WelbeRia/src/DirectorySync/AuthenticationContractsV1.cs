using WelbeRia.PowerSyncPro.Agents;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DirectorySync
{
    /// <summary>
    /// Agent details with the runbook and the account SIDs it is running under
    /// </summary>
    public class RunbookAccess : AgentInfoBase
    {
        /// <summary>
        /// The Account SIDS of the account the runbook is running under
        /// </summary>
        public List<string> Sids { get; set; }
        /// <summary>
        /// The runbook being managed
        /// </summary>
        public Guid RunbookId { get; set; }
    }

    /// <summary>
    /// The id and public key of an agent
    /// </summary>
    public class AgentKey
    {
        /// <summary>
        /// The private setters make this constructor the only place either value is set, so a key
        /// pairs one agent id with one public key for its lifetime.
        /// </summary>
        public AgentKey(Guid agentId, byte[] publicKey)
        {
            AgentId = agentId;
            // The array is kept as passed, not copied, and null is accepted.
            PublicKey = publicKey;
        }

        /// <summary>
        /// The agent id
        /// </summary>
        public Guid AgentId { get; private set; }
        /// <summary>
        /// The public key of the agent
        /// </summary>
        public byte[] PublicKey { get; private set; }
    }

    /// <summary>
    /// Result of an operation
    /// </summary>
    public class OperationResult2 : AgentMessage
    {
        /// <summary>
        /// Whether the operation succeeded
        /// </summary>
        public bool Succeeded { get; set; }
    }
}
