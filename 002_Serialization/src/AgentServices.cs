using Microsoft.Extensions.DependencyInjection;
using WelbeRia.PowerSyncPro.Agents;

namespace Serialization;

internal static class AgentCoreServices
{
    /// <summary>
    /// The agent itself and the HTTP client the agent library's API calls use.
    /// </summary>
    public static void AddCoreServices(IServiceCollection services)
    {
        services.AddSingleton<IAgent, PasswordAgent>();
        services.AddHttpClient("PowerSyncClient");
    }
}

internal static class ServiceConfigurator
{
    /// <summary>
    /// What the password sync worker runs on: the server session, the drop folder and the change processing.
    /// </summary>
    public static void AddCommonServices(IServiceCollection services)
    {
        services.AddSingleton<IServerConnection, ServerConnection>();
        services.AddSingleton<IAsyncSender, ControlLoopClient>();
        services.AddSingleton<IDuplexStreamHandler, PasswordProcessor>();
        services.AddSingleton<IMessageQueue, DropFolderQueue>();
        services.AddSingleton<IAgentNotifier, RemoteAuditLogger>();
        services.AddSingleton<IEntryResolver, PasswordSyncHandler2>();
        services.AddSingleton<IEntityLocator, DirectoryEntityLocator>();
    }
}
