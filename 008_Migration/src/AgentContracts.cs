// Interfaces and classes of the service side, written from their implementations and callers.
namespace Migration
{
    // Runs a runbook's command package (startup and completion phases).
    public interface IHashComputer
    {
        void Compute(byte[] package, byte[] packageHash, ILoggingContext logger);
    }

    // OneDrive steps of the applications phase.
    public interface IPackageRegistry
    {
        void Initialize(ILoggingContext logger);
        Task RegisterPackageAsync(Runbook runbook, string sourceTenantIds, string newFolderName, ILoggingContext logger, CancellationToken stoppingToken);
        void StorePackageFile(ProxyAutoDetectMode silentAccountConfig, ILoggingContext logger);
    }

    // Entra ID readiness check and join of the domain-join phase.
    internal interface IPackageValidator
    {
        Task<bool> ValidatePackagePolicyAsync(Runbook runbook, DomainJoinRunbook2 phase, string tenantId, string targetDomain, bool enrollInIntune, ILoggingContext logger);
        Task<bool> ValidatePackageAsync(Runbook runbook, DomainJoinRunbook2 phase, string tenantId, string targetDomain, ILoggingContext logger);
    }

    // Runs an installer program (PowerShell for provisioning packages) and hands back what it printed.
    public interface IPackageInstaller
    {
        Task<PackageInstallResult> InstallPackageAsync(string fileName, string arguments, CancellationToken cancellationToken);
    }

    public record PackageInstallResult(int ExitCode, string StandardOutput, string StandardError);

    // Reads the bulk enrollment token out of a provisioning package (BulkTokenReader).
    internal interface IHashProvider
    {
        string ComputeHash(byte[] packageBytes, ILoggingContext logger);
    }

    public interface IEventSink2
    {
        void OnEvent(ILoggingContext logger);
    }

    public interface INextStep
    {
        void ClearLastLoggedOnUser(ILoggingContext logger);
    }

    public interface IProcessor
    {
        void Process(Runbook runbook, ILoggingContext logger);
    }

    public interface IPolicyHandler
    {
        void Notify(Runbook runbook, ILoggingContext logger);
        void Apply(MigrationMode mode, IDocumentRepository repository, IRunbookStore runbookStore, ILoggingContext logger);
    }

    public interface IPackageQueue
    {
        Task EnqueuePackagesAsync(List<string> sourceHosts, string targetHost, Runbook runbook, ILoggingContext logger, CancellationToken stoppingToken);
    }

    public interface ITaskRunner
    {
        Task QueueTask(Runbook runbook, ILoggingContext logger, CancellationToken stoppingToken);
        Task RunTask(Runbook runbook, ILoggingContext logger, CancellationToken stoppingToken);
    }

    public interface IPackageSession
    {
        void AttachFile(Runbook runbook, ProxyAutoDetectMode mode, ILoggingContext logger);
        Task OpenSessionAsync(Runbook runbook, ILoggingContext logger, CancellationToken stoppingToken);
    }

    public interface ISecurityWriter
    {
        void ApplyAccessRule(bool changeSids, bool isInitialIteration, Runbook runbook, MigrationMode mode, IDocumentRepository repository, ILoggingContext logger);
    }

    public interface IPackageResolver
    {
        Task<(bool Success, bool Reboot)> ResolveDependenciesAsync(IProcessManager sessionManager, UserSession userDetails, List<string> paths, bool moveFile, ILoggingContext logger, FileStore storage, CancellationToken stoppingToken);
        void ReportResolutionError(List<string> paths, FileStore storage, UserProfile state, string sid, ILoggingContext logger);
    }

    // Profile access of the agent (ProfileMigrationService); not the registry settings of 010.
    public interface IAgentSettings
    {
        UserProfile? GetProfile(string sid, ILoggingContext? logger);
        List<UserProfile> GetAllProfiles(ILoggingContext? logger);
        HarvestResult HarvestUserProfiles(DeviceInfoProvider source, ILoggingContext? logger);
        List<string> GetNonDomainGroupSids();
        List<string>? GetProfilesToMigrate();
        Dictionary<string, string> GetMigratedUsersMapping();
        Task SetProfilesToMigrate(List<string> userSidsToMigrate);
        Task SaveMigratedUsersMapping(Dictionary<string, string> removedUserSidsMapping);
        Task AddUserToMigrate(string userSid);
        Task<string?> GetAppDataPath(string userSid, CancellationToken cancellationToken, ILoggingContext? logger);
        Task<string?> GetLocalAppDataPath(string userSid, CancellationToken cancellationToken, ILoggingContext? logger);
        Task<string?> GetLocalAppDataPathForSession(UserSession? session, string userSid, CancellationToken cancellationToken, ILoggingContext? logger);
    }

    public interface IAccountProvider
    {
        IEnumerable<SidTranslationService.UserProfileToTranslate> BuildTranslations(Runbook runbook, ILoggingContext loggingContext);
        IEnumerable<SidTranslationService.UserProfileToTranslate> ResolveTranslations(Runbook runbook, ILoggingContext loggingContext);
    }

    // Persistent counters of the agent, kept in its registry settings (010).
    public class AgentOptions(WelbeRia.PowerSyncPro.Agents.IAgentSettings settings)
    {
        public int? GetNumber(string name) => settings.GetValue(name) is { } value ? Convert.ToInt32(value) : null;

        public void AddValue(string name, int value) => settings.SetValue(name, value);

        public long? GetFromRegistry(string name) => settings.GetValue(name) is { } value ? Convert.ToInt64(value) : null;

        public void AddToRegistry(string name, long value) => settings.SetValue(name, value.ToString());

        public void RemoveAllSyncPersistence() => settings.DeleteAllSettings();
    }

}

namespace Migration
{
    // One harvested profile (the wire item plus what the agent knows of its domain).
    public class HarvestEntry : WelbeRia.PowerSyncPro.Agents.Dtos.UserProfileSpecificPayloadItem
    {
        public string AgentDomain { get; set; }
        public bool IsWorkstation { get; set; }
    }
}
