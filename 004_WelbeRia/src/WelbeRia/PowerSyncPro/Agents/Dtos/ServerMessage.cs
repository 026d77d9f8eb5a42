/*
 * Message holding an error text plus a payload and signature stored as base64 strings for JSON.
 * PayloadBytes and SignatureBytes are not serialized. They decode and encode those strings and
 * pass null straight through. A string that is not valid base64 makes the getter throw
 * FormatException.
 */
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Encryption;

namespace WelbeRia.PowerSyncPro.Agents.Dtos
{
    /// <summary>
    /// This is the message that the server sends to the agent
    /// </summary>
    public class ServerMessage : IHasPayloadWithSignature
    {
        public string ErrorMessage { get; set; }
        public string Payload { get; set; }
        public string Signature { get; set; }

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
