using Abp.Dependency;


namespace WelbeRia.PowerSyncPro.Logging;

public enum EventLogEvent
{
    PrivateKeyMissing = 1
}

/// <summary>Writes the server's administrative events (the "PowerSyncPro" event source).</summary>
public interface IEventLogLogger
{
    void LogError(string message, EventLogEvent eventId);
}

/// <summary>There is no Windows Event Log here: the events go to the server's log.</summary>
public class EventLogLogger : IEventLogLogger, ITransientDependency
{
    public Castle.Core.Logging.ILogger Logger { get; set; } = Castle.Core.Logging.NullLogger.Instance;

    public void LogError(string message, EventLogEvent eventId)
    {
        Logger.Error($"[{eventId}] {message}");
    }
}
