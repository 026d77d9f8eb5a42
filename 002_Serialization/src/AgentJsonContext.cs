using System.Text.Json.Serialization;

namespace Serialization;

[JsonSerializable(typeof(AgentInfo))]
[JsonSerializable(typeof(AgentCatalog))]
[JsonSerializable(typeof(List<byte>))]
[JsonSerializable(typeof(PasswordSyncDto))]
[JsonSerializable(typeof(AgentOptions))]
[JsonSerializable(typeof(IEnumerable<byte>))]
[JsonSerializable(typeof(PasswordAgentMarker))]
[JsonSerializable(typeof(Item2))]
[JsonSerializable(typeof(AgentRegistrationResult))]
[JsonSerializable(typeof(AgentRecordSet))]
[JsonSerializable(typeof(ParameterSet))]
[JsonSerializable(typeof(EnvelopeContent))]
[JsonSerializable(typeof(Outcome))]
[JsonSerializable(typeof(DeviceRecord))]
[JsonSerializable(typeof(Item))]
internal partial class AgentJsonContext : JsonSerializerContext
{
}
