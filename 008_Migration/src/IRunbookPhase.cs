/*
 * Public phase contract with polymorphic JSON: the serialized phase type selects the concrete
 * class on load. It also offers readiness and runnability checks.
 */
using JsonSubTypes;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace Migration;

/// <summary>
/// An unmapped type value falls back to NullStep rather than failing; Startup, for example, loads
/// as MigrationStep.
/// </summary>
[JsonConverter(typeof(JsonSubtypes), "RunbookPhaseType")]
[JsonSubtypes.KnownSubType(typeof(MigrationStep), DomainJoinTarget.Startup)]
[JsonSubtypes.KnownSubType(typeof(DomainJoinRunbook2), DomainJoinTarget.DeviceState)]
[JsonSubtypes.KnownSubType(typeof(PermissionUpdateTask), DomainJoinTarget.Permissions)]
[JsonSubtypes.KnownSubType(typeof(TenantReconfigurationPhase), DomainJoinTarget.Apps)]
[JsonSubtypes.KnownSubType(typeof(CommandPackagePhase), DomainJoinTarget.Completion)]
[JsonSubtypes.FallBackSubType(typeof(NullStep))]
public interface IRunbookPhase
{
    [JsonIgnore]
    bool IsComplete { get; }
    
    bool CanRun(IRunbookContext context, ILoggingContext logging);

    bool IsReady(ILoggingContext logging);

    /// <summary>
    /// Must match the discriminator name in the converter attribute.
    /// </summary>
    [JsonProperty("RunbookPhaseType")]
    DomainJoinTarget PhaseType { get; }

    [JsonProperty("PhaseStatus")]
    RunbookStatus PhaseStatus { get; set; }
}
