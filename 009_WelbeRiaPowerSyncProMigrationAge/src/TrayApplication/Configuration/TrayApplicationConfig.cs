/*
 * Settings: the Windows service name to watch and control, and the poll interval in milliseconds.
 */
namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.Configuration
{
    public class TrayApplicationConfig
    {
        public int ServicePollingInterval { get; set; }
        public string ServiceName { get; set; }
    }
}
