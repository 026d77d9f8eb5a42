/*
 * Declares a listener that is run with an agent control loop client and a cancellation token and
 * publishes received commands through CommandRequestedEvent.
 */
using static WelbeRia.PowerSyncPro.Driver.Data.AgentControlLoop;
using static WelbeRia.PowerSyncPro.Driver.Data.RemoteJobLoggingProcess;

namespace WelbeRia.PowerSyncPro.SyncAgent
{
    public interface IControlLoopListener
    {
        event ControlLoopListener.CommandReceivedEventHandler CommandRequestedEvent;

        void Run(AgentControlLoopClient commandClientProxy, CancellationToken cancellationToken);
    }
}
