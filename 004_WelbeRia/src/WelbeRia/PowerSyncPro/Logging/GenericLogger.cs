/*
 * Forwards every ILogger call to an inner logger whose category is the simple name of T, with
 * PowerSyncPro as the fallback category.
 */
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.Logging;

public class GenericLogger<T> : IGenericLogger<T>
{
    private readonly ILogger _logger;

    public GenericLogger( ILoggerFactory loggerFactory )
    {
        string categoryName = "PowerSyncPro";

        var type = typeof( T );
        // Type.Name is the short name without the namespace, so a generic type such as List<int>
        // gives List`1.
        if( !String.IsNullOrEmpty( type.Name ) )
        {
            categoryName = type.Name;
        }

        _logger = loggerFactory.CreateLogger( categoryName );
    }

    public IDisposable BeginScope<TState>( TState state ) => _logger.BeginScope( state );
    public bool IsEnabled( LogLevel logLevel ) => _logger.IsEnabled( logLevel );
    public void Log<TState>( LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter )
    {
        _logger.Log( logLevel, eventId, state, exception, formatter );
    }
}
