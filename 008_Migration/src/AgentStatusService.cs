/*
 * Holds the agent's current state behind a lock and raises StateChanged only when a different
 * value is assigned.
 */
namespace Migration;

using WelbeRia.PowerSyncPro.MigrationAgent;
[HostedService]
public class AgentStatusService : IStateful
{
    private AgentService.State currentState;
    private readonly object stateLock = new();
    public AgentService.State CurrentState
    {
        get { lock (stateLock) { return currentState; } }
        set
        {
            lock (stateLock)
            {
                if (value != currentState)
                {
                    currentState = value;
                    // Raised while the lock is held, so handlers run synchronously in the order
                    // the changes happened, and assigning the same value twice raises nothing.
                    StateChanged?.Invoke(this, currentState);
                }
            }
        }
    }
    public event EventHandler<AgentService.State> StateChanged;
}
