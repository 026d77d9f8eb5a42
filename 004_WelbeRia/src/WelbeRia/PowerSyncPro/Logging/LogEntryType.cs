namespace WelbeRia.PowerSyncPro.Logging;

public enum LogEntryType
{
    /// <summary>
    /// Explicit values 0 to 3 fix each type's number.
    /// </summary>
    [DisplayName("Information")]
    Info = 0,
    [DisplayName("Warning")]
    Warning = 1,
    [DisplayName("Error")]
    Error = 2,
    [DisplayName("Skip")]
    Skip = 3,
    /// <summary>No type given; the server's log pages leave it out of their severity lists.</summary>
    Undefined = -1
}
