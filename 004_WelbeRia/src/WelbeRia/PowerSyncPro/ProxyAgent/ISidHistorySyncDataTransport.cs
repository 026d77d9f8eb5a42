/*
 * SID history sync transport that holds sync requests and sync results in two concurrent queues,
 * alongside the base connection state.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public interface ISidHistorySyncDataTransport : IDataTransport, ITransient
{
    public ConcurrentQueue<SidHistorySyncResult> SidHistorySyncResults { get; }
    public ConcurrentQueue<SidHistorySyncData> SidHistorySyncRequests { get; }
}
