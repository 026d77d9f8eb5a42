/*
 * Real-time password sync transport: requests wait in a queue, while responses are kept in a
 * string-keyed dictionary so each can be looked up by key.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public interface IRealTimePasswordSyncDataTransport : IDataTransport, ITransient
{
    public void ClearQueues();
    public ConcurrentQueue<SyncPasswordRequest> SyncPasswordRequests { get; }
    public ConcurrentDictionary<string, SyncPasswordResponse> SyncPasswordReponses { get; }
}
