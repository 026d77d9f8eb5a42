/*
 * Pauses execution at the call site when a debugger is attached, and does nothing otherwise.
 */
namespace DirectorySync
{
    using System.Diagnostics;

    public static class DebugHelper
    {
        public static void BreakIfDebuggerAttached()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }
}
