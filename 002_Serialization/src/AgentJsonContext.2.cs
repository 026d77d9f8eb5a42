using System.Text.Json;
using System.Text.Json.Serialization;

namespace Serialization;

[JsonSerializable(typeof(AgentConfigPayload))]
[JsonSerializable(typeof(AgentDetailsResponse))]
[JsonSerializable(typeof(List<Byte>))]
[JsonSerializable(typeof(AgentHeartbeat))]
[JsonSerializable(typeof(AgentStatus))]
[JsonSerializable(typeof(IEnumerable<Byte>))]
[JsonSerializable(typeof(AgentCommand))]
[JsonSerializable(typeof(AgentConfiguration))]
[JsonSerializable(typeof(AgentError))]
[JsonSerializable(typeof(AgentAcknowledgement))]
[JsonSerializable(typeof(AgentCommandResult))]
[JsonSerializable(typeof(AgentInventoryData))]
[JsonSerializable(typeof(SyncPasswordResponse))]
[JsonSerializable(typeof(AgentPayload))]
[JsonSerializable(typeof(AgentEvent))]
[JsonSourceGenerationOptions(UseStringEnumConverter = true, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
internal partial class AgentJsonContext : JsonSerializerContext;
