/*
 * Defines the agent registration types: the RegistrationStep enum, EncryptedRegisterAgentDto with
 * the agent's identity, certificate and versions, OfflineDomainJoinData describing a machine to
 * join, and RegisterAgentDto, which carries a step, a message and a payload and signature as
 * base64 strings. RegisterAgentDto's byte properties convert those strings and pass null through.
 */
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Encryption;

namespace WelbeRia.PowerSyncPro.Agents
{
    /// <summary>
    /// Fail is the first member, so its value is zero and it is the default of any Step that is
    /// never set.
    /// </summary>
    public enum RegistrationStep
    {
        Fail,
        Initial,
        Confirmed,
        AgentConfirmed,
        Complete,
    }
}

namespace WelbeRia.PowerSyncPro.Agents.Dtos
{
    public class EncryptedRegisterAgentDto
    {
        public Guid? AgentId { get; set; }
        public string Domain { get; set; }
        public string MachineName { get; set; }
        public RegistrationStep Step { get; set; }
        public AgentType AgentType { get; set; }
        public byte[] Certificate { get; set; }
        /// <summary>
        /// PreSharedKey and PreSharedKeyTenantId are skipped by System.Text.Json, so they are
        /// absent from serialized output and must be filled in locally.
        /// </summary>
        [JsonIgnore]
        public string PreSharedKey { get; set; }
        [JsonIgnore]
        public int PreSharedKeyTenantId { get; set; }
        public string Version { get; set; }
        public string OSVersion { get; set; }
    }

    public class OfflineDomainJoinData
    {
        public bool AllowAccountReuse { get; set; }
        public string Domain { get; set; }
        public string MachineName { get; set; }
        public string OrgUnit { get; set; }
    }

    public class RegisterAgentDto : IHasPayloadWithSignature
    {
        public RegistrationStep Step { get; set; }
        public string Payload { get; set; }
        public string Message { get; set; }
        public string Signature { get; set; }
        public string Version { get; set; }
        public string Domain { get; set; }
        public string MachineName { get; set; }
        /// <summary>
        /// Nullable, unlike AgentType on EncryptedRegisterAgentDto, so a message can leave it out.
        /// </summary>
        public AgentType? AgentType { get; set; }

        /// <summary>
        /// Invalid base64 in Payload or Signature makes the matching getter throw FormatException.
        /// </summary>
        [JsonIgnore]
        public byte[] PayloadBytes
        {
            get => Payload != null ? Convert.FromBase64String(Payload) : null;
            set => Payload = value == null ? null : Convert.ToBase64String(value);
        }

        [JsonIgnore]
        public byte[] SignatureBytes
        {
            get => Signature != null ? Convert.FromBase64String(Signature) : null;
            set => Signature = value == null ? null : Convert.ToBase64String(value);
        }
    }
}
