using EmbeddedResources;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Registration;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Import;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory.OfflineDomainJoin;
using WelbeRia.PowerSyncPro.Driver.ActiveDirectory.RefreshSchema;
using WelbeRia.PowerSyncPro.PasswordSyncing;
using WelbeRia.PowerSyncPro.SyncAgent;
using WelbeRia.PowerSyncPro.SyncAgent.Processors;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Pipes;

namespace ActiveDirectoryImport;

internal static class Program
{
    public static void Main(string[] args) => CreateHostBuilder(args).Build().Run();

    public static IHostBuilder CreateHostBuilder(string[] args) => Host.CreateDefaultBuilder(args)
        // Elsewhere the default console logger writes the log.
        .ConfigureLogging(l => { if (OperatingSystem.IsWindows()) l.AddEventLog(c => c.SourceName = "PowerSyncPro Sync Agent"); })
        .ConfigureServices((context, s) =>
        {
            s.AddAgentServices();
            s.AddServiceConnectionPointSupport(context);
            s.AddHttpClient();

            s.AddSingleton<IAgent, SyncAgent>();
            s.AddSingleton(sp => sp.GetRequiredService<IAgent>().Settings);

            s.AddTransient<IDomainStorage, RegistryDomainStorage>();
            s.AddTransient<IDomainStateChannel, PipeStateChannel>();
            s.AddSingleton<IDomainStateSavedHandler, DomainStateSavedHandler>();
            s.AddSingleton<IControlLoopListener, ControlLoopListener>();
            s.AddSingleton<IGrpcAgentRunner, GrpcAgentRunner>();
            s.AddTransient<IRealTimePasswordSyncProcessor, RealTimePasswordSyncProcessor>();
            s.AddTransient<IOfflineDomainJoinProcessRunner, OfflineDomainJoinRunner>();
            s.AddTransient<ISyncAgentPeriodicCertificateUpdater, RemoteCertificateUpdater>();
            s.AddTransient<IPasswordTokenValidator, PasswordTokenValidator>();

            s.AddTransient<IImportStreamHandler, ImportObjectsSender>();
            s.AddTransient<ICommandProcessor, RefreshSchemaHandler>();
            s.AddTransient<IExportObjectsHandler, ActiveDirectoryExportProcess>();
            s.AddTransient<IImportContainersHandler, ActiveDirectoryImportContainersProcess>();
            s.AddTransient<IPasswordSyncProcessHost, ActiveDirectoryPasswordSyncProcess>();
            s.AddTransient<ISyncStreamHandler, SidHistorySyncRunner>();

            s.AddTransient<IActiveDirectoryConnectionHelper, ActiveDirectoryConnectionHelper>();
            s.AddTransient<IActiveDirectoryRefreshSchemaDriverLocal, ActiveDirectoryRefreshSchemaDriverLocal>();
            s.AddTransient<IActiveDirectoryImportContainersDriverLocal, ActiveDirectoryImportContainersDriverLocal>();
            s.AddTransient<IActiveDirectoryDeletedObjectsDriverLocal, ActiveDirectoryDeletedObjectsDriverLocal>();
            s.AddTransient<IActiveDirectoryOfflineDomainJoinDriverLocal, ActiveDirectoryOfflineDomainJoinDriverLocal>();

            s.AddHostedService<Worker>();
            s.AddHostedService<DomainStateSyncWorker>();
        })
        .UseWindowsService();
}
