using System.Collections.Generic;
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace Serialization;

/// <summary>
/// Source-generated serialization context for the password agent's message types.
/// </summary>
[JsonSerializable(typeof(RegisterAgentDto))]
[JsonSerializable(typeof(AgentPublicDetailsHeader))]
[JsonSerializable(typeof(List<byte>))]
[JsonSerializable(typeof(EncryptedRegisterAgentDto))]
[JsonSerializable(typeof(UpdatedCertificatePayload))]
[JsonSerializable(typeof(IEnumerable<byte>))]
[JsonSerializable(typeof(PasswordSyncLogMessage))]
[JsonSerializable(typeof(TranslatedPasswordHeader))]
[JsonSerializable(typeof(AgentPublicDetails))]
[JsonSerializable(typeof(RemoteAgentHeaderMessage))]
[JsonSerializable(typeof(PasswordSetHeaderVersion))]
[JsonSerializable(typeof(SyncPasswordRequest))]
[JsonSerializable(typeof(SyncPasswordResponse))]
[JsonSerializable(typeof(PasswordHeaderWithUsn))]
[JsonSerializable(typeof(TranslateHeaderResponse))]
internal partial class AgentJsonContext : JsonSerializerContext
{
}
