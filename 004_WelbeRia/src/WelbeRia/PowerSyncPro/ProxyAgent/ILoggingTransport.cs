/*
 * Transport that carries log messages in a single concurrent queue.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public interface ILoggingTransport: IDataTransport, ITransient
{
    public ConcurrentQueue<LogMessage> LoggingQueue { get; }
}
