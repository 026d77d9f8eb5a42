/*
 * Starts one notification process per active session each time it is refreshed, but only while the
 * account store is enabled. Running processes are kept in a concurrent dictionary keyed by session
 * id, so a repeat refresh does not start a second one for the same session. Each entry is removed
 * when its process exits.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Migration;

[HostedService]
internal class ServiceUnavailableNotifier : IRefreshable
{
    private readonly IProcessManager _processManager;
    private readonly IAccountStore _accountStore;
    private readonly ConcurrentDictionary<int, Process> _notificationProcesses = new ConcurrentDictionary<int, Process>();

    public ServiceUnavailableNotifier(
        IProcessManager processManager,
        IAccountStore accountStore)
    {
        _processManager = processManager;
        _accountStore = accountStore;
    }
    
    public void Refresh()
    {
        if(!_accountStore.IsEnabled) return;
        foreach (var activeSessionId in _processManager.GetProcessIds())
        {

            if (!_notificationProcesses.ContainsKey(activeSessionId))
            {
                // Passed as the process argument string, with the tenant id appended.
                var pipeName = $"-service-unavailable-notification {_accountStore.TenantId}";
                var process = _processManager.StartProcess(pipeName, activeSessionId, ErrorHandler.OnError);
                _notificationProcesses.TryAdd(activeSessionId, process);
                // Removing the entry on exit lets a later Refresh start a new notification in that
                // session.
                Task.Run(() => process.WaitForExitAsync().ContinueWith(t =>
                {
                    _notificationProcesses.TryRemove(activeSessionId, out _);
                }));
            }
        }   
    }
}
