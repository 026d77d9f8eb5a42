/*
 * Agent-tracking transport that adds one concurrent queue of log messages, created with the
 * instance and exposed get-only.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data;
using Microsoft.Extensions.Options;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

internal class LoggingTransport : DataTransport, ILoggingTransport
{
    public ConcurrentQueue<LogMessage> LoggingQueue { get; } = new();

    public LoggingTransport(IOptions<JobConfig> jobConfig) : base(jobConfig)
    {
    }
}
