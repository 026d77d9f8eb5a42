/*
 * Reads Windows user profiles from the ProfileList registry key, resolves their owners through
 * local or domain account lookups, and keeps migration state on disk through the file store.
 * GetAllProfiles opens the key once and passes it to the private GetProfile for each SID subkey;
 * HarvestUserProfiles turns those profiles into harvest entries. The SIDs to migrate and the
 * migrated users mapping are JSON files, each loaded into a field on first use and served from
 * that field afterwards. The AppData lookups ask a user session through the process manager first
 * and fall back to that user's registry hive.
 */
using System.DirectoryServices.AccountManagement;
using System.Management;
using System.Security.Principal;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace Migration
{
    [HostedService]
    public class ProfileMigrationService(FileStore fileStore, ILoggerFactory loggerFactory, IProcessManager processManager) : IAgentSettings
    {
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; each subkey under it is named by a SID string.
        /// </summary>
        internal const string ProfileListKeyPath = @"software\microsoft\windows nt\currentversion\profilelist";
        /// <summary>
        /// Meant to follow a SID under HKEY_USERS, which is why it starts with a backslash.
        /// </summary>
        internal const string UsersHiveKeyPath = @"\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
        private const string SidsToMigrateFileName = "ProfilesToMigrate.json";
        private const string MigratedUsersMappingFileName = "MigratedUsersMapping.json";

        private readonly IProcessManager _processManager = processManager;
        private readonly ILogger _logger = loggerFactory.CreateLogger("User Profile Access");
        private readonly FileStore _fileStore = fileStore;
        /// <summary>
        /// Filled from the mapping file by GetMigratedUsersMapping and handed out by reference;
        /// SaveMigratedUsersMapping writes the file without updating this field.
        /// </summary>
        private readonly Dictionary<string, string> _removedUserSidsMapping = [];

        // Cache for SIDs we want to migrate
        private List<string>? _sidsToMigrate;

        /// <summary>
        /// Checks that a subkey with that SID exists before reading it, so an unknown SID or an
        /// unreadable ProfileList key gives null.
        /// </summary>
        public UserProfile? GetProfile(string sid, ILoggingContext? logger)
        {
            using var profileList = Registry.LocalMachine.OpenSubKey(@"software\microsoft\windows nt\currentversion\profilelist");
            if (profileList is not null && profileList.GetSubKeyNames().Contains(sid))
            {
                return GetProfile(profileList, sid, logger);
            }
            return null;
        }

        /// <summary>
        /// Subkeys that fail validation are dropped, so the list can be shorter than the subkey
        /// count; it is empty when the key cannot be opened.
        /// </summary>
        public List<UserProfile> GetAllProfiles(ILoggingContext? logger)
        {
            var infos = new List<UserProfile>();
            using var profileList = Registry.LocalMachine.OpenSubKey(@"software\microsoft\windows nt\currentversion\profilelist");
            if (profileList is not null)
            {
                var subKeys = profileList.GetSubKeyNames();
                for (int i = 0; i < subKeys.Length; i++)
                {
                    var currentSub = subKeys[i];
                    var info = GetProfile(profileList, currentSub, logger);
                    if (info is not null)
                    {
                        infos.Add(info);
                    }
                }
            }

            return infos;
        }

        /// <summary>
        /// Returns a profile only when the binary sid value parses, passes the validator and
        /// renders to exactly the subkey name; anything else yields null.
        /// </summary>
        private UserProfile? GetProfile(RegistryKey profileList, string sid, ILoggingContext? logger)
        {
            using var subKey = profileList.OpenSubKey(sid);

            if (subKey is null)
            {
                return null;
            }

            // Decode RegBinary to byte[]
            var sidBytes = (byte[]?)subKey.GetValue("sid");
            if (sidBytes is null)
            {
                return null;
            }

            // Convert to SecurityIdentifier
            try
            {
                // The constructor throws on a malformed byte array, which the catch below turns
                // into a logged null.
                var secId = new SecurityIdentifier(sidBytes, 0);
                var sidStr = secId.ToString();

                // Check is sid is actually a user sid
                if (SidStringValidator.IsValidWindowsSid(sidStr))
                {
                    // check if it matches the registry key name
                    if (sid == sidStr)
                    {
                        var info = new UserProfile();
                        info.LastLogonTime = GetProfileLoadTime(subKey);
                        // Missing values default to 0; the unboxing cast expects a DWORD and
                        // throws for any other value type, which lands in the catch.
                        info.Flags = (int)(subKey.GetValue("Flags") ?? 0);
                        info.State = (int)(subKey.GetValue("State") ?? 0);
                        info.Sid = sidStr;
                        info.ProfileImagePath = (string?)subKey.GetValue("ProfileImagePath");
                        return info;
                    }
                    else
                    {
                        logger?.LogError("Profile sid {0} does not match key name {1}", sidStr, sid);
                    }
                }

            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "Error processing profile {0}", sid);
            }

            return null;
        }

        /// <summary>
        /// Both halves must exist; a profile with no recorded load time gets null rather than a
        /// time built from zeros.
        /// </summary>
        private DateTime? GetProfileLoadTime(RegistryKey link)
        {
            var lower = link.GetValue("LocalProfileLoadTimeLow");
            var higher = link.GetValue("LocalProfileLoadTimeHigh");

            if (lower is null || higher is null)
            {
                return null;
            }

            var time = new System.Runtime.InteropServices.ComTypes.FILETIME();
            time.dwLowDateTime = (int?)lower??0;
            // The low half is widened through uint so it is not sign-extended: high 1 and low -1
            // (all bits set) give 4294967296 + 4294967295 = 8589934591, whereas adding -1 as a
            // long would give 4294967295.
            time.dwHighDateTime = (int?)higher??0;

            // Combine high and low to a 64-bit unsigned int
            long fileTime = ((long)time.dwHighDateTime << 32) + (uint)time.dwLowDateTime;
            // Create DateTime from FILETIME
            DateTime loadTimeUtc = DateTime.FromFileTime(fileTime);
            return loadTimeUtc;
        }

        /// <summary>
        /// Every valid profile yields one entry with path, SID and load time; the account name is
        /// added only for SIDs matching the source's domain SID or for other domain SIDs.
        /// </summary>
        public HarvestResult HarvestUserProfiles(DeviceInfoProvider source, ILoggingContext? logger)
        {
            var userProfileInfos = GetAllProfiles(logger);

            var result = new HarvestResult();
            // Name used to reach a domain controller; GetDomain is called a second time when its
            // value differs from the computer name.
            var domainName = source.ComputerName == source.GetDomain() ? source.ComputerName : source.GetDomain();
            // Machine context on the local computer, shared by every PopulateUser call in the
            // loop.
            var context = new PrincipalContext(ContextType.Machine, Environment.MachineName);

            foreach (var profileInfo in userProfileInfos)
            {
                var user = new HarvestEntry();
                user.ProfilePath = profileInfo.ProfileImagePath;
                user.Sid = profileInfo.Sid;
                user.LocalLogonTime = profileInfo.LastLogonTime;
                try
                {
                    // Three cases: a SID matching source.DomainSid is resolved locally, another
                    // valid domain SID goes to the domain controller, and any other SID is kept
                    // with only the basic fields.
                    if (SidStringValidator.CompareSidStrings(profileInfo.Sid, source.DomainSid)) 
                    {
                        PopulateUser(source, context, profileInfo, user);
                    } 
                    else if (SidStringValidator.IsValidWindowsSid(profileInfo.Sid) && SidStringValidator.IsDomainSid(profileInfo.Sid))
                    {
                        UseSpecificDomainDc(domainName, profileInfo.Sid, user, logger);
                    } 

                    // Reached for domain SIDs even when the controller lookup failed, since
                    // UseSpecificDomainDc catches its own errors; only a throw from PopulateUser
                    // drops the entry.
                    result.Profiles.Add(user);
                }
                catch (Exception ex)
                {
                    logger?.LogError(ex, "Error harvesting profile with SID {0} with agent on {1} with domain name {2}", profileInfo.Sid, source.DomainName, domainName);
                }
            }

            return result;
        }

        private void PopulateUser(DeviceInfoProvider source, PrincipalContext context, UserProfile profileInfo, HarvestEntry user)
        {
            // FindByIdentity returns null when no account matches, so reading Name then throws and
            // HarvestUserProfiles logs the profile and leaves it out.
            var result = UserPrincipal.FindByIdentity(context, IdentityType.Sid, profileInfo.Sid);
            user.UserName = result.Name;
            user.AgentDomain = source.DomainName;
            user.IsWorkstation = true;
        }

        /// <summary>
        /// Errors are logged and swallowed, so the caller still keeps the entry without the fields
        /// DomainUserLookup would have filled.
        /// </summary>
        private void UseSpecificDomainDc(string domain, string sid, HarvestEntry user, ILoggingContext? logger)
        {
            try
            {
                // We query the source's respective domain controller for the actual user
                PrincipalContext domainContext = new PrincipalContext(ContextType.Domain, domain);
                DomainUserLookup.PopulateUser(domainContext, sid, user);
            }
            catch(Exception ex)
            {
                logger?.LogError(ex, "Error harvesting profile with SID {0} with domain name {1}, falling back to NTAccount method", sid, domain);
            }
        }

        /// <summary>
        /// Asks WMI for groups whose Domain differs from this machine's name, so groups defined on
        /// the local machine are excluded.
        /// </summary>
        public List<string> GetNonDomainGroupSids()
        {
            string querySid = "Win32_Group";
            string condition = "DOMAIN <> '" + Environment.MachineName + "'";
            string[] selectedProperties = { "SID" };
            SelectQuery query = new (querySid, condition, selectedProperties);

            var searcher = new ManagementObjectSearcher(query);
            // A set, so a SID reported by several group objects appears once in the result.
            HashSet<string> wSids = [];
            foreach (ManagementObject group in searcher.Get())
            {
                var sid = (string?)group["SID"];
                if (sid is not null) 
                {
                    wSids.Add(sid);
                }
            }
            return wSids.ToList();
        }

        /// <summary>
        /// A missing file returns null without caching, so the file is checked again on the next
        /// call; a JSON null also leaves the cache unset.
        /// </summary>
        public List<string>? GetProfilesToMigrate()
        {
            if (_sidsToMigrate is null)
            {
                if (!_fileStore.DoesFileExist(SidsToMigrateFileName))
                {
                    return null;
                }
                var sidsToMigrateString = _fileStore.ReadAllText(SidsToMigrateFileName);
                _sidsToMigrate = JsonSerializer.Deserialize<List<string>>(sidsToMigrateString);
            }

            return _sidsToMigrate;
        }

        public Dictionary<string, string> GetMigratedUsersMapping()
        {
            // An empty dictionary counts as not loaded, so an absent or empty mapping file is
            // looked up again on every call.
            if(_removedUserSidsMapping.Count==0)
            {
                if (_fileStore.DoesFileExist(MigratedUsersMappingFileName))
                {
                    var mappingString = _fileStore.ReadAllText(MigratedUsersMappingFileName);
                    var mapping = JsonSerializer.Deserialize<Dictionary<string, string>>(mappingString);
                    if (mapping is not null)
                    {
                        foreach (var kvp in mapping)
                        {
                            _removedUserSidsMapping.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }

            return _removedUserSidsMapping;
        }

        /// <summary>
        /// The cache is replaced before the write, so later reads see the new list even if the
        /// write fails.
        /// </summary>
        public async Task SetProfilesToMigrate(List<string> userSidsToMigrate)
        {
            _sidsToMigrate = userSidsToMigrate;
            var json = JsonSerializer.Serialize(userSidsToMigrate);
            await _fileStore.WriteAllTextAsync(SidsToMigrateFileName, json);
        }

        public async Task SaveMigratedUsersMapping(Dictionary<string, string> removedUserSidsMapping)
        {
            var json = JsonSerializer.Serialize(removedUserSidsMapping);
            await _fileStore.WriteAllTextAsync(MigratedUsersMappingFileName, json);
        }

        public async Task AddUserToMigrate(string userSid)
        {
            // With a cached list this adds to that same instance, so cache and file both gain the
            // SID; with no file the new list is written but not cached and is read back on the
            // next call. A SID already present is added again.
            var sidsToMigrate = GetProfilesToMigrate() ?? [];
            sidsToMigrate.Add(userSid);
            await _fileStore.WriteAllTextAsync(SidsToMigrateFileName, JsonSerializer.Serialize(sidsToMigrate));
        }

        public async Task<string?> GetAppDataPath(string userSid, CancellationToken cancellationToken, ILoggingContext? logger)
        {
            // A user session, when one exists for the SID, is asked first; a null reply falls
            // through to the registry.
            var session = _processManager.GetChannel(userSid);
            if (session is not null) 
            {
                var userHome = await _processManager.ReadOutputAsync(session.SessionId, _ => { }, cancellationToken);
                if(userHome is not null)
                {
                    return userHome;
                }
            }

            // HKEY_USERS holds a SID only while that user's hive is loaded, so a logged-off user
            // usually gets null here.
            using var registryKey = Registry.Users.OpenSubKey($@"{userSid}\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
            if (registryKey is null)
            {
                logger?.LogWarning($"Could not load shell folder for {userSid}");
                return null;
            }
            // Null when the hive is loaded but has no AppData value.
            return (string?)registryKey.GetValue("AppData");
        }

        public async Task<string?> GetLocalAppDataPath(string userSid, CancellationToken cancellationToken, ILoggingContext? logger)
        {
            var session = _processManager.GetChannel(userSid);
            if (session is not null)
            {
                // Reads the session's error stream, whereas GetAppDataPath reads its output
                // stream.
                var userHome = await _processManager.ReadErrorAsync(session.SessionId, _ => { }, cancellationToken);
                if (userHome is not null)
                {
                    return userHome;
                }
            }

            using var registryKey = Registry.Users.OpenSubKey($@"{userSid}\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
            if (registryKey is null)
            {
                logger?.LogWarning($"Could not load shell folder for {userSid}");
                return null;
            }
            // Same registry fallback as GetAppDataPath, reading the Local AppData value instead.
            return (string?)registryKey.GetValue("Local AppData");
        }

        /// <summary>
        /// Like GetLocalAppDataPath, but the caller supplies the session instead of it being looked
        /// up by SID; a null session goes straight to the registry.
        /// </summary>
        public async Task<string?> GetLocalAppDataPathForSession(UserSession? session, string userSid, CancellationToken cancellationToken, ILoggingContext? logger)
        {
            if (session is not null)
            {
                var userHome = await _processManager.ReadErrorAsync(session.SessionId, _ => { }, cancellationToken);
                if (userHome is not null)
                {
                    return userHome;
                }
            }

            using var registryKey = Registry.Users.OpenSubKey($@"{userSid}\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
            if (registryKey is null)
            {
                logger?.LogWarning($"Could not load shell folder for {userSid}");
                return null;
            }
            return (string?)registryKey.GetValue("Local AppData");
        }
    }
}
