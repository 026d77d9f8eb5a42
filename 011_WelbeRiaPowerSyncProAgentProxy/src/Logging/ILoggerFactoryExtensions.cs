/*
 * Creates a logger whose category is the type T and logs that T is initialised, so a constructor
 * gets its logger and announces readiness in one call.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.AgentProxy.Logging;

public static class ILoggerFactoryExtensions
{
    public static ILogger ServiceLoggerReady<T>(this ILoggerFactory loggerFactory) where T : class
    {
        var serviceLogger = loggerFactory.CreateLogger(typeof(T));
        serviceLogger.ServiceReady<T>();

        return serviceLogger;
    }
}
