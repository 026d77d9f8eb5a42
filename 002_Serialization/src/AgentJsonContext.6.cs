using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Serialization;

/// <summary>
/// Source-generated serialization context for the password agent's message types.
/// </summary>
[JsonSerializable(typeof(AgentConfigPayload))]
[JsonSerializable(typeof(AgentDetailsResponse))]
[JsonSerializable(typeof(List<byte>))]
[JsonSerializable(typeof(AgentHeartbeat))]
[JsonSerializable(typeof(AgentStatus))]
[JsonSerializable(typeof(IEnumerable<byte>))]
[JsonSerializable(typeof(AgentCommand))]
[JsonSerializable(typeof(AgentConfiguration))]
[JsonSerializable(typeof(AgentError))]
[JsonSerializable(typeof(AgentAcknowledgement))]
[JsonSerializable(typeof(AgentCommandResult))]
[JsonSerializable(typeof(AgentInventoryData))]
[JsonSerializable(typeof(SyncPasswordResponse))]
[JsonSerializable(typeof(AgentPayload))]
[JsonSerializable(typeof(AgentEvent))]
internal partial class AgentJsonContext : JsonSerializerContext
{
}
