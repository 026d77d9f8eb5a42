/*
 * Defines int-backed enums for result severity, progress stages, operation and sync states,
 * directory kinds and scopes, attribute and permission update modes, report levels and access
 * levels. Many members carry a FieldName attribute whose text can differ from the member name,
 * such as "Device State" for DeviceState and "Leave Alone" for LeaveAlone.
 */
#nullable disable

namespace DirectorySync;

public enum ResultSeverity : int
{
    [FieldName("Information")]
    Information = 0,
    [FieldName("Warning")]
    Warning = 1,
    [FieldName("Error")]
    Error = 2,
    [FieldName("Skip")]
    Skip = 3,
}

public enum ProgressStage : int
{
    /// <summary>
    /// Invalid is 1 rather than 0, so a default ProgressStage, which is 0, matches no named member.
    /// </summary>
    [FieldName("Invalid")]
    Invalid = 1,
    [FieldName("Startup")]
    Startup = 100,
    [FieldName("Device State")]
    DeviceState = 200,
    [FieldName("Permissions")]
    Permissions = 300,
    [FieldName("Applications")]
    Applications = 400,
    [FieldName("Completion")]
    Completion = 500,
}

public enum OperationOutcome : int
{
    Unknown = 0,
    Queued = 1,
    Completed = 2,
    Failed = 3,
}

public enum DirectoryType : int
{
    [FieldName("None")]
    None = 0,
    [FieldName("Active Directory")]
    ActiveDirectory = 1,
    [FieldName("Entra ID")]
    EntraId = 2,
}

public enum DirectoryScope : int
{
    [FieldName("None")]
    None = 0,
    [FieldName("Active Directory")]
    ActiveDirectory = 1,
    [FieldName("Entra ID")]
    EntraId = 2,
    /// <summary>
    /// The value 3 numerically equals ActiveDirectory | EntraId, that is 1 | 2.
    /// </summary>
    [FieldName("All Directories")]
    AllDirectories = 3,
}

public enum SyncPhase : int
{
    None = 0,
    Queued = 1,
    Starting = 2,
    Running = 3,
    Pausing = 4,
    Paused = 5,
    Stopping = 6,
    Stopped = 7,
}

public enum ResultCode : int
{
    /// <summary>
    /// Unset is -1, so a default ResultCode, which is 0, reads as Succeeded rather than Unset.
    /// </summary>
    Unset = -1,
    Succeeded = 0,
    Warned = 1,
    Failed = 2,
}

public enum AttributeUpdateMode : int
{
    [FieldName("Leave Alone")]
    LeaveAlone = 0,
    [FieldName("Clear")]
    Clear = 1,
    [FieldName("Set")]
    Set = 2,
}

public enum PermissionUpdateMode : int
{
    [FieldName("Don't update permissions")]
    DontUpdate = 0,
    [FieldName("Only add permissions")]
    OnlyAdd = 1,
    [FieldName("Add and remove permissions")]
    AddAndRemove = 2,
}

public enum ReportLevel : int
{
    Disabled = 0,
    Enabled = 1,
    /// <summary>
    /// Forced is 3, leaving 2 with no named member.
    /// </summary>
    Forced = 3,
}

public enum AccessLevel : int
{
    None = 0,
    ReadOnly = 1,
    ReadWrite = 2,
    FullControl = 3,
}
