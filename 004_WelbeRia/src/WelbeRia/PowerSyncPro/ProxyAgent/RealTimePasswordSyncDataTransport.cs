/*
 * Holds a queue of incoming password requests and a dictionary of responses keyed by string, on
 * top of the agent-tracking base. The constructor sets the connected flag to false explicitly.
 * ClearQueues empties both collections in place.
 */
using System.Buffers.Text;
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;
using Microsoft.Extensions.Options;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public class RealTimePasswordSyncDataTransport : DataTransport, IRealTimePasswordSyncDataTransport
{
    public ConcurrentQueue<SyncPasswordRequest> SyncPasswordRequests { get; } = new();
    public ConcurrentDictionary<string, SyncPasswordResponse> SyncPasswordReponses { get; } = new();

    public RealTimePasswordSyncDataTransport(IOptions<JobConfig> jobConfig) : base(jobConfig) => IsAgentConnected = false;

    public void ClearQueues()
    {
        SyncPasswordReponses.Clear();
        SyncPasswordRequests.Clear();
    }
}
