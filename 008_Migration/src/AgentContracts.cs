// Interfaces and classes of the service side, written from their implementations and callers.
namespace Migration
{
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
