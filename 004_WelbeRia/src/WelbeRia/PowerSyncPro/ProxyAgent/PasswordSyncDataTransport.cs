/*
 * Agent-tracking transport with one concurrent queue of password sync requests and one of results,
 * both created with the instance and never replaced.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;
using WelbeRia.PowerSyncPro.Driver;
using Microsoft.Extensions.Options;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public class PasswordSyncDataTransport : DataTransport, IPasswordSyncDataTransport
{
    public ConcurrentQueue<PasswordSyncResult> PasswordSyncResults { get; } = new();
    public ConcurrentQueue<PasswordSyncData> PasswordSyncRequests { get; } = new();

    public PasswordSyncDataTransport(IOptions<JobConfig> jobConfig) : base(jobConfig)
    {
    }
}
