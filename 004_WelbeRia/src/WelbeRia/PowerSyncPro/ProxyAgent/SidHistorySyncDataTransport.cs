using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data;
using Microsoft.Extensions.Options;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public class SidHistorySyncDataTransport : DataTransport, ISidHistorySyncDataTransport
{
    public ConcurrentQueue<SidHistorySyncResult> SidHistorySyncResults { get; } = new();
    public ConcurrentQueue<SidHistorySyncData> SidHistorySyncRequests { get; } = new();

    public SidHistorySyncDataTransport(IOptions<JobConfig> jobConfig) : base(jobConfig)
    {
    }
}
