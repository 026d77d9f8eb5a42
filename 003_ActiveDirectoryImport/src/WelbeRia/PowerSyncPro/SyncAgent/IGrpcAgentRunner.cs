/*
 * Declares an agent runner that is started with a server URL and a stopping token, and exposes its
 * ServerUrl and whether it is currently idle.
 */
using WelbeRia.PowerSyncPro.Driver.Data;
using static WelbeRia.PowerSyncPro.Driver.Data.AgentControlLoop;
using static WelbeRia.PowerSyncPro.Driver.Data.RemotePasswordSyncService;
using WelbeRia.PowerSyncPro.SyncAgent.Processors;
using WelbeRia.PowerSyncPro.SyncAgent.Resources;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace WelbeRia.PowerSyncPro.SyncAgent;

public interface IGrpcAgentRunner
{
    string ServerUrl { get; }

    bool Idle { get; }

    void Run(string url, CancellationToken stoppingToken);

}
