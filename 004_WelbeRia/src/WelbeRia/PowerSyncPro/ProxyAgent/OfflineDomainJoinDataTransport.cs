/*
 * Pairs a request queue and a result queue of offline domain join data on top of the
 * agent-tracking base. ClearQueues empties both in place, keeping the same queue instances.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Driver;
using Microsoft.Extensions.Options;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public class OfflineDomainJoinDataTransport : DataTransport, IOfflineDomainJoinDataTransport
{
    public ConcurrentQueue<OfflineDomainJoinPackageResult> OfflineDomainJoinResults { get; } = new();
    public ConcurrentQueue<OfflineDomainJoinData> OfflineDomainJoinRequests { get; } = new();

    public OfflineDomainJoinDataTransport(IOptions<JobConfig> jobConfig) : base(jobConfig)
    {
    }

    public void ClearQueues()
    {
        OfflineDomainJoinRequests.Clear();
        OfflineDomainJoinResults.Clear();
    }
}
