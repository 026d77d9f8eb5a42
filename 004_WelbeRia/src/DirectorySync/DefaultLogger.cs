/*
 * Wraps one framework logger created under the fixed category "PowerSyncPro" and passes every
 * scope, level check and log write to it unchanged, so it can be handed out wherever ILogScope or
 * ILogger is expected.
 */
using Microsoft.Extensions.Logging;

namespace DirectorySync;

public class DefaultLogger : ILogScope, ILogger
{
    private readonly ILogger _logger;

    public DefaultLogger(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger("PowerSyncPro");
    }

    public IDisposable BeginScope<TState>(TState state) where TState : notnull
    {
        return _logger.BeginScope(state);
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return _logger.IsEnabled(logLevel);
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        _logger.Log(logLevel, eventId, state, exception, formatter);
    }
}
