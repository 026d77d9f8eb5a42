/*
 * Provides fixed-format log messages for the gRPC services: readiness by type name, call start and
 * finish tagged with the gRPC method and the caller's peer address, and errors with both a short
 * and a full exception text.
 */
using System.Text;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.AgentProxy.Logging;

public static class ILoggerExtensions
{
    public static void ServiceReady<T>(this ILogger logger) where T : class
    {
        logger.LogInformation(typeof(T).Name + " initialised");
    }
    
    public static void ServiceCallBegin(this ILogger logger, ServerCallContext context)
    {
        logger.LogInformation("Service invoked : "
                              + context.Method
                              + ", host : " + context.Peer );
    }
    
    public static void ServiceCallEnd(this ILogger logger, ServerCallContext context)
    {
        logger.LogInformation("Service completed : "
                              + context.Method
                              + ", host : " + context.Peer );
    }
    
    public static void ServiceError<T>(this ILogger logger, System.Exception ex) where T : class
    {
        StringBuilder stringBuilder = new StringBuilder();
        // The first line names the failing type and the exception message, and the second adds the
        // exception's full ToString text, so the message text appears twice in the entry.
        stringBuilder.AppendLine($"{typeof(T).Name} Error : {ex.Message}");
        stringBuilder.AppendLine($"{ex}");
              
        logger.LogError(stringBuilder.ToString(), ex);

    }
}
