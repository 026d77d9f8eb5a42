/*
 * Channel for exchanging domain messages, with a connect step that takes a server-or-client
 * choice, message reads and writes, and waits for a peer connecting or disconnecting.
 */
namespace WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Pipes;

public interface IDomainStateChannel
{
    Task Connect(bool isServer);

    void Disconnect();

    PipeMessage ReadMessage();

    void WriteMessage(PipeMessage message);

    Task WaitForConnectionAsync(CancellationToken stoppingToken);

    Task WaitForDisconnectAsync();

    bool IsConnected();
}

/// <summary>
/// Values start at 1, so a default zero value matches neither type.
/// </summary>
public enum PipeMessageType
{
    StoreDomains = 1,
    ProvideDomains = 2
}
