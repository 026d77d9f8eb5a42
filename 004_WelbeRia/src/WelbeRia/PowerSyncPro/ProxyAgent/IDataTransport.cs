/*
 * Base transport contract: an id, a correlation id, agent connection flags, recent-data tracking
 * through MarkDataSeen, and a connection guard.
 */
using System.Collections.Concurrent;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public interface IDataTransport : ITransient
{
    ulong Id { get; }

    string CorrelationId { get; set; }

    bool IsAgentConnected { get; set; }

    bool HasAgentConnected { get; }
    
    public bool HasReceivedRecentData { get; }

    public void MarkDataSeen();

    public void ThrowIfNotConnected();
}
