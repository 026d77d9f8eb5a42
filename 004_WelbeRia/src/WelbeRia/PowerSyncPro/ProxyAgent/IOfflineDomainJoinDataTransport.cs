/*
 * Offline domain join transport: requests and package results move through two concurrent queues,
 * and ClearQueues empties them.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Driver;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public interface IOfflineDomainJoinDataTransport: IDataTransport, ITransient
{
    void ClearQueues();
    ConcurrentQueue<OfflineDomainJoinPackageResult> OfflineDomainJoinResults { get; }
    ConcurrentQueue<OfflineDomainJoinData> OfflineDomainJoinRequests { get; }
}
