/*
 * Named-pipe endpoint used by both the status stream and the command calls; "." addresses the
 * local machine.
 */
namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.Configuration;

public class Constants
{
    public const string PipeName = "PSP_MA_TRAY_PIPE";
    public const string PipeHost = ".";
}
