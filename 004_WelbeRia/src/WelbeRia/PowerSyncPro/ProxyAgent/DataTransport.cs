/*
 * Base state for a per-correlation transport that tracks a remote agent: whether it is connected
 * now, whether it ever connected, and when data last arrived. Every flag is a long read and
 * written through Interlocked, so threads can share one instance. ThrowIfNotConnected turns a lost
 * connection, or silence past the configured timeout, into a RemoteAgentException. Callers reset
 * the silence timer with MarkDataSeen.
 */
using Microsoft.Extensions.Options;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public abstract class DataTransport : IDataTransport, ITransient
{
    /// <summary>
    /// Static, so it is shared by every subclass; each new transport gets the next id, starting at
    /// 1.
    /// </summary>
    private static ulong IdCounter;
    private readonly long _timeoutInMilliseconds;
    private long _isAgentConnected;
    private long _hasAgentConnected;
    private long _lastDataTicks;

    public string CorrelationId { get; set; }
    public ulong Id { get; init; }


    protected DataTransport(IOptions<JobConfig> jobConfig)
    {
        _timeoutInMilliseconds = (long)jobConfig.Value.RemoteAgentTimeout.TotalMilliseconds;
        // The timer starts at construction, so a fresh transport counts as recent until one
        // timeout has passed.
        _lastDataTicks = Environment.TickCount64;
        Id = Interlocked.Increment(ref IdCounter);
    }

    public bool IsAgentConnected
    {
        get => Interlocked.Read(ref _isAgentConnected) == 1;
        set
        {
            Interlocked.Exchange(ref _isAgentConnected, Convert.ToInt64(value));
            // Only true is latched, so setting false later leaves HasAgentConnected true.
            if (value)
                Interlocked.Exchange(ref _hasAgentConnected, Convert.ToInt64(value));
        }
    }

    public bool HasAgentConnected => Interlocked.Read(ref _hasAgentConnected) == 1;

    /// <summary>
    /// TickCount64 counts milliseconds; with a 30000 ms timeout and data last seen at tick 1000,
    /// this stays true until tick 31000.
    /// </summary>
    public bool HasReceivedRecentData => Interlocked.Read(ref _lastDataTicks) + _timeoutInMilliseconds > Environment.TickCount64;

    public void ThrowIfNotConnected()
    {
        if (!IsAgentConnected)
            throw new RemoteAgentException("Remote Agent has disconnected unexpectedly");

        if (!HasReceivedRecentData)
            throw new RemoteAgentException($"Have not heard from the Remote Agent within the timeout period. Correlation Id: {CorrelationId}.");
    }

    public void MarkDataSeen() => Interlocked.Exchange(ref _lastDataTicks, Environment.TickCount64);
}
