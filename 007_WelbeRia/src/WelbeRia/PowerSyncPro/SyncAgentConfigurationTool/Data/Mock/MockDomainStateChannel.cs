/*
 * Implements the domain state channel with no pipe behind it; Connect ignores isServer and returns
 * an already completed task, so a caller awaiting the connection continues at once.
 */
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Pipes;

namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Mock;

public class MockDomainStateChannel : IDomainStateChannel
{
    public System.Threading.Tasks.Task Connect(bool isServer)
    {
        return Task.CompletedTask;
    }

    public void Disconnect()
    {
        throw new NotImplementedException();
    }

    public bool IsConnected()
    {
        throw new NotImplementedException();
    }

    public PipeMessage ReadMessage()
    {
        throw new NotImplementedException();
    }

    public Task WaitForConnectionAsync(CancellationToken stoppingToken)
    {
        throw new NotImplementedException();
    }

    public Task WaitForDisconnectAsync()
    {
        throw new NotImplementedException();
    }

    public void WriteMessage(PipeMessage message)
    {
        throw new NotImplementedException();
    }
}
