/*
 * Adds one concurrent queue of container details to the agent-tracking base; the queue is created
 * with the instance and is never replaced.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data;
using Microsoft.Extensions.Options;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

internal class ImportContainersDataTransport : DataTransport, IImportContainersDataTransport
{
    public ConcurrentQueue<ContainerDetails> ContainersQueue { get; } = new();

    public ImportContainersDataTransport(IOptions<JobConfig> jobConfig) : base(jobConfig)
    {
    }
}
