/*
 * Restarts the machine when the agent stops, but only after Terminate has set the flag. Before
 * restarting it runs the scheduled job, then the submitter check, and then launches a forced
 * reboot.
 */
using System.Diagnostics;

namespace Migration;

[HostedService]
internal class ShutdownScheduler(IScheduledJob scheduledJob, ISubmitter submitter) : IAgentLifecycle
{
    private bool _isShuttingDown;

    public bool IsShuttingDown
    {
        get => _isShuttingDown;
        private set => _isShuttingDown = value;
    }

    public void Terminate()
    {
        IsShuttingDown = true;
    }

    public async Task StopAsync()
    {
        if (IsShuttingDown)
        {
            await scheduledJob.RunJobAsync();
            await submitter.CheckAsync();

            // A signed-in user gets 60 seconds before the reboot; with no session it is immediate.
            var secondsDelay = SessionManager.HasUserSession() ? 60 : 0;

            var processStartInfo = new ProcessStartInfo("shutdown.exe", $"-r -f -t {secondsDelay}")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                ErrorDialog = false
            };

            var process = Process.Start(processStartInfo);
        }
    }
}
