using Microsoft.Win32;

namespace Migration;

/// <summary>
/// Active Setup: Windows runs the recorded command (StubPath) once for each user at their next log on.
/// </summary>
internal class ActiveSetupRecorder : IPhaseHandler
{
    private const string InstalledComponents = @"SOFTWARE\Microsoft\Active Setup\Installed Components";

    public void Handle(Runbook runbook, ActiveSetupConstants.LogLevel level, string commandLine, ILoggingContext logging)
    {
        try
        {
            using var component = Registry.LocalMachine.CreateSubKey($@"{InstalledComponents}\{{{runbook.Id}}}", true);
            component.SetValue(string.Empty, runbook.Name ?? runbook.Id.ToString());
            component.SetValue("StubPath", commandLine);
            component.SetValue("Version", "1,0,0,0");
            component.SetValue("IsInstalled", 1, RegistryValueKind.DWord);
        }
        catch (Exception ex)
        {
            logging.LogError(ex, "Could not create the Active Setup record");
        }
    }
}
