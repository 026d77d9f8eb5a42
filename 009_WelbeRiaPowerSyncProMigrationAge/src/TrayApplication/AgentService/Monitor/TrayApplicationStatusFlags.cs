/*
 * Bit flags that tell the tray which agent actions to show. The event sink combines them, and
 * SystemTrayIcon.HandleFlag reads them.
 */
using System;

namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.AgentService.Monitor
{
    [Flags]
    public enum TrayApplicationStatus
    {
        FetchRunbooksAvailable  = 1 << 0,
        MigrateNowAvailable     = 1 << 1, 
        ApplicationAvailable    = 1 << 2,
        NotRegistered           = 1 << 3
    }

    public class TrayApplicationStatusArgs : EventArgs
    {
        public TrayApplicationStatus TrayApplicationStatus { get; set; }
        public string Message { get; set; }
    }
}
