/*
 * Signed message from an agent, with Base64 payload and signature strings plus the thumbprint,
 * machine name, domain and agent type. The byte-array views decode or encode Base64 on each
 * access, map null to null, and are left out of JSON.
 */
using WelbeRia.PowerSyncPro.Encryption;
using System.Text.Json.Serialization;

namespace WelbeRia.PowerSyncPro.Agents.Dtos;
public class AgentMessage : IHasPayloadWithSignature
{
    public string Payload { get; set; }
    public string Signature { get; set; }
    public string Thumbprint { get; set; }
    public string ComputerName { get; set; }
    public string Domain { get; set; }
    public AgentType AgentType { get; set; }

    [JsonIgnore]
    public byte[] PayloadBytes 
    {
        get => Payload is null ? null : Convert.FromBase64String(Payload);
        set => Payload = value is null ? null : Convert.ToBase64String(value);
    }

    [JsonIgnore]
    public byte[] SignatureBytes  
    {
        get => Signature is null ? null : Convert.FromBase64String(Signature);
        set => Signature = value is null ? null : Convert.ToBase64String(value);
    }
}
