using System.CodeDom.Compiler;

namespace Serialization;

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.106+a37a0b4b70")]
internal enum StatusCode : int
{
    None = 0,
    Ready = 1,
    Running = 2,
    Paused = 3,
    Stopped = 4,
    Failed = 5,
    Completed = 6,
    Cancelled = 7,
    TimedOut = 8,
    Retrying = 9,
    Queued = 10,
    Rejected = 11,
    Unknown = 12,
}
