/*
 * Breaks into an attached debugger and does nothing when none is attached.
 */
using System.Diagnostics;


namespace WelbeRia.PowerSyncPro.Diagnostics
{
    public static class DebugSupport
    {
        public static void BreakIfDebug()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }
}
