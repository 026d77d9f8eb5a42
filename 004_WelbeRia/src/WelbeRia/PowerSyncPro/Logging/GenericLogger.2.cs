/*
 * Forwards every ILogger call unchanged to a single logger that the factory creates under the
 * fixed category name PowerSyncPro.
 */
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.Logging;

public class GenericLogger : IGenericLogger
{
    private readonly ILogger _logger;

    public GenericLogger( ILoggerFactory loggerFactory )
    {
        // The category is fixed here, while the generic version uses the type name of T.
        _logger = loggerFactory.CreateLogger( "PowerSyncPro" );
    }

    public IDisposable BeginScope<TState>( TState state ) => _logger.BeginScope( state );
    public bool IsEnabled( LogLevel logLevel ) => _logger.IsEnabled( logLevel );
    public void Log<TState>( LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter )
    {
        _logger.Log( logLevel, eventId, state, exception, formatter );
    }
}
