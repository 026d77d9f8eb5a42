using JsonSubTypes;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace Migration;

[JsonConverter(typeof(JsonSubtypes), "RunbookPhaseType")]
[JsonSubtypes.KnownSubType(typeof(MigrationStep), DomainJoinTarget.BackupLaptop)]
[JsonSubtypes.KnownSubType(typeof(DomainJoinRunbook2), DomainJoinTarget.DataCopy)]
[JsonSubtypes.KnownSubType(typeof(PermissionUpdateTask), DomainJoinTarget.FoldersPermissions)]
[JsonSubtypes.KnownSubType(typeof(TenantReconfigurationPhase), DomainJoinTarget.EnvironmentSetup)]
[JsonSubtypes.KnownSubType(typeof(CommandPackagePhase), DomainJoinTarget.CleanupLaptop)]
[JsonSubtypes.FallBackSubType(typeof(NullStep))]
public interface IRunbookPhase
{
    [JsonIgnore]
    bool IsComplete { get; }
    
    bool CanRun(IRunbookContext context, ILoggingContext logging);

    bool IsReady(ILoggingContext logging);

    [JsonProperty("RunbookPhaseType")]
    DomainJoinTarget PhaseType { get; }

    [JsonProperty("PhaseStatus")]
    RunbookStatus PhaseStatus { get; set; }
}
