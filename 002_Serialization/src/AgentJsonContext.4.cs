using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Collections.Generic;

namespace Serialization;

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
internal partial class AgentJsonContext : JsonSerializerContext, IJsonTypeInfoResolver { }
