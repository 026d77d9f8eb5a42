/*
 * Rewrites Windows registry data so that user profiles follow SID translations resolved through an
 * IDocumentRepository. Apply first renames SID-named keys and values under the machine
 * IdentityStore tree. For each profile from the agent settings, it then creates or updates a
 * ProfileList entry under the translated SID, loads the user and classes hives, and rewrites
 * owners, groups, access rules and audit rules across them. Where a key cannot be opened, it
 * temporarily takes ownership of the key and restores it afterwards. Notify then deletes the old
 * ProfileList and ProfileGuid entries and saves the old-to-new mapping. Both rely on the Logger
 * and tracker properties, which only Apply assigns, so Apply must run first on an instance.
 */
namespace Migration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text.RegularExpressions;
    using Microsoft.Win32;

    /// <summary>
    /// Handles one SID migration pass as an IPolicyHandler: Apply does the registry rewriting and
    /// Notify the ProfileList cleanup that follows it.
    /// </summary>
    internal class IdentityStoreMigrationOperation : IPolicyHandler
    {
        /// <summary>
        /// Registry paths opened under HKLM; ProfileList holds one subkey per profile SID, and
        /// letter case does not matter because registry key names are case-insensitive.
        /// </summary>
        private const string ProfileListSubKey = @"software\microsoft\windows nt\currentversion\profilelist";
        /// <summary>
        /// Subkeys here are named by a profile's GUID in braced form; Notify removes the one
        /// belonging to an old SID entry.
        /// </summary>
        private const string ProfileGuidSubKey = @"software\microsoft\windows nt\currentversion\profileguid";
        /// <summary>
        /// Machine-wide tree whose SID-named subkeys and string values MigrateIdentityStore
        /// translates.
        /// </summary>
        private const string IdentityStoreSubKey = @"SOFTWARE\Microsoft\IdentityStore";
        /// <summary>
        /// Parent of the sync root subkeys, whose names embed an owning SID between '!' separators
        /// that UpdateUserSyncRoot rewrites.
        /// </summary>
        private const string OneDriveSyncRootRegistryKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\SyncRootManager";
        /// <summary>
        /// Length of the HKEY_USERS prefix including its backslash, 11 characters; GetKeyOwner uses
        /// it to cut the hive name out of a key path.
        /// </summary>
        private static readonly int HKEY_USERS_Length = @"HKEY_USERS\".Length;
        /// <summary>
        /// Supplies the profile list, stores the migrated-user mapping and records SIDs eligible
        /// for user runbooks.
        /// </summary>
        private readonly IAgentSettings agentSettings;
        private readonly DeviceInfoProvider deviceInfoProvider;
        /// <summary>
        /// Only called through LogMessage, with each profile's old and translated SIDs.
        /// </summary>
        private readonly IProcessManager processManager;

        public IdentityStoreMigrationOperation(
            IAgentSettings settings,
            DeviceInfoProvider dip,
            IProcessManager pm)
        {
            agentSettings = settings;
            deviceInfoProvider = dip;
            processManager = pm;
        }

        /// <summary>
        /// Set by Apply before any migration step runs; every private method logs through it.
        /// </summary>
        private ILoggingContext Logger { get; set; }

        /// <summary>
        /// Source of SID translations, assigned in Apply; Resolve yields the new SID string or null
        /// when a name has no translation, and each caller here skips on null. Notify also reads
        /// it, so it is only usable after Apply.
        /// </summary>
        private IDocumentRepository ObjectIdentityTranslationTracker { get; set; }

        /// <summary>
        ///     Removes the profile list entries of user profiles that have a translated SID and records the
        ///     translations in the profile list backup.
        /// </summary>
        /// <param name="runbook"></param>
        /// <param name="logger"></param>
        public void Notify(Runbook runbook, ILoggingContext logger)
        {
            // For each profile whose SID translates and whose translated ProfileList entry exists,
            // deletes the old ProfileList entry and its ProfileGuid entry, then adds old-to-new
            // pairs to the mapping loaded from the agent settings and saves it.
            var userTranslations = agentSettings.GetAllProfiles(logger);
            var userTranslationMap = userTranslations.Select(x => x.Sid);
            var profileList = userTranslationMap.ToList();
            var profileSidTranslation = agentSettings.GetMigratedUsersMapping();
            logger.ReportInfo("Translating the user profiles");
            // Pairs each profile SID with its translation, drops those without one and keys the
            // result by old SID; ToDictionary throws if the same SID is listed twice.
            var inverseProfileSidTranslation = profileList.Select(userProfile => (userProfile, ObjectIdentityTranslationTracker.Resolve(userProfile)))
                .Where(x => x.Item2 != null)
                .ToDictionary(x => x.userProfile, x => x.Item2);

            foreach (var profile in profileList)
                if (inverseProfileSidTranslation.TryGetValue(profile, out var newSid))
                {
                    // The entry under the translated SID is the one MigrateProfileListProfile
                    // creates or updates; if it is missing, this profile's old entry is left
                    // untouched.
                    using var profileRegistryKey =
                        Registry.LocalMachine.OpenSubKey($@"{ProfileListSubKey}\{newSid}");
                    if (profileRegistryKey == null) continue;

                    logger.ReportInfo("Removing old profile " + profile + " from registry");

                    // Quick clean - also remove garbage from the system from the (no longer maintained) profile guid thing.
                    using var profileRegistryKeyByGuid = Registry.LocalMachine.OpenSubKey($@"{ProfileListSubKey}\{profile}");
                    // The old entry's guid value points at a ProfileGuid subkey; a missing value,
                    // an unparsable string or Guid.Empty skips that cleanup.
                    var guidString = profileRegistryKeyByGuid.GetValue("guid") as string;
                    if (guidString is not null)
                    {
                        if (Guid.TryParse(guidString, out var g))
                        {
                            if (g != Guid.Empty)
                            {
                                // Format B renders the GUID in braces, so the path becomes
                                // ProfileGuid\{...} as the subkey is named.
                                using var profileGuidRegistryKey = Registry.LocalMachine.OpenSubKey(
                                    $"{ProfileGuidSubKey}\\{g:B}"
                                );
                                if (profileGuidRegistryKey != null)
                                {
                                    logger.ReportInfo($"Removing old guid {g} from registry");
                                    // Passing false makes a missing key a no-op rather than an
                                    // exception.
                                    Registry.LocalMachine.DeleteSubKeyTree(
                                        $"{ProfileGuidSubKey}\\{g:B}",
                                        false
                                    );
                                }
                            }
                        }
                    }

                    // Deletes the whole old ProfileList entry, values and subkeys alike; false
                    // again tolerates it being gone already.
                    Registry.LocalMachine.DeleteSubKeyTree($@"{ProfileListSubKey}\{profile}", false);

                    // Recorded only after the deletion returned, so the saved mapping names
                    // profiles whose old entry was removed.
                    profileSidTranslation[profile] = newSid;
                }

            // Blocks on the save so Notify does not return before the mapping is stored.
            agentSettings.SaveMigratedUsersMapping(profileSidTranslation).Wait();
        }

        /// <summary>
        ///     Migrates the IdentityStore hive and the user profiles to the translated SIDs
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="repository"></param>
        /// <param name="runbookStore"></param>
        /// <param name="logger"></param>
        public void Apply(
            MigrationMode mode,
            IDocumentRepository repository,
            IRunbookStore runbookStore,
            ILoggingContext logger
        )
        {
            // DoNotUpdate returns before anything is touched, which also leaves Logger and the
            // tracker unassigned in that case.
            if (mode == MigrationMode.DoNotUpdate) return;

            // Both properties are assigned first because every migration step below reads them.
            Logger = logger;
            ObjectIdentityTranslationTracker = repository;
            // The IdentityStore tree is translated before the per-profile work; the two steps
            // share nothing but the tracker and logger.
            MigrateIdentityStore();
            MigrateUserProfiles(runbookStore, mode);
        }

        private void MigrateUserProfiles(
            IRunbookStore runbookStore,
            MigrationMode mode
        )
        {
            Logger.ReportInfo("Migrating User profiles");
            // Profiles come from a fresh enumeration of the agent settings, and each is processed
            // in turn.
            foreach (var userSid in agentSettings.GetAllProfiles(Logger))
            {
                // Resolves the profile's SID to its translated SID string and converts it for use
                // in ACL rules.
                var existingSidString = ObjectIdentityTranslationTracker.Resolve(userSid.Sid);
                var existingSid = SidStringValidator.ToSecurityIdentifier(existingSidString);
                // A result equal to IdentityHolder.Identity counts as having no translation: the
                // profile is logged and skipped, with no ProfileList or hive changes.
                if (existingSid == IdentityHolder.Identity)
                {
                    Logger.ReportWarning(
                        "Unable to find SID translation for {0}",
                        userSid.Sid
                    );
                    continue;
                }

                processManager.LogMessage(userSid.Sid, Logger);
                processManager.LogMessage(existingSidString, Logger);
                // The profile list is fetched again here so the ProfileList step can see whether
                // an entry under the translated SID already exists.
                MigrateProfileListProfile(existingSidString, existingSid, userSid, agentSettings.GetAllProfiles(Logger));

                // The patterns found for this user and target SID go to both hive walks as regular
                // expressions of key paths to leave alone.
                var patterns = runbookStore.Search(userSid, existingSidString);
                MigrateNormalHive(userSid, existingSidString, existingSid, patterns, mode);
                MigrateClassesHive(userSid, existingSidString, existingSid, patterns, mode);
            }
        }


        /// <summary>
        ///     Migrate the profile list profile so services use the new user
        /// </summary>
        /// <param name="profileSid"></param>
        /// <param name="migrateToSid"></param>
        /// <param name="userHive"></param>
        /// <param name="existingUserSids"></param>
        private void MigrateProfileListProfile(string profileSid, SecurityIdentifier migrateToSid,
            UserProfile userHive, List<UserProfile> existingUserSids)
        {
            // Case-insensitive match, so SID strings differing only in letter case are treated as
            // equal; a hit means the translated SID already has a profile entry of its own.
            var existingUserSidInstance = existingUserSids.FirstOrDefault(
                f => f.Sid.Equals(profileSid, StringComparison.OrdinalIgnoreCase)
            );

            // Opened writable because both branches create or change a subkey of ProfileList.
            using var profileListKey = Registry.LocalMachine.OpenSubKey(ProfileListSubKey, true);
            if (existingUserSidInstance == null)
            {
                // A new entry copies State, Flags and ProfileImagePath from the old profile, so
                // the translated SID is pointed at the same profile folder.
                Logger.ReportInfo("Creating new profile [{0}] in registry", profileSid);
                var profileRegistryKey = profileListKey.CreateSubKey(
                    profileSid
                );
                // try/finally disposes the created key even if one of the writes throws.
                try
                {
                    profileRegistryKey.SetValue(
                        "State",
                        userHive.State,
                        RegistryValueKind.DWord
                    );
                    profileRegistryKey.SetValue(
                        "Flags",
                        userHive.Flags,
                        RegistryValueKind.DWord
                    );
                    profileRegistryKey.SetValue(
                        "ProfileImagePath",
                        userHive.ProfileImagePath,
                        RegistryValueKind.ExpandString
                    );
                    // Sid is stored in binary SID form; BinaryLength sizes the buffer exactly
                    // before GetBinaryForm fills it from offset 0.
                    var sidBuffer = new byte[migrateToSid.BinaryLength];
                    migrateToSid.GetBinaryForm(sidBuffer, 0);
                    profileRegistryKey.SetValue(
                        "Sid",
                        sidBuffer,
                        RegistryValueKind.Binary
                    );
                }
                finally
                {
                    profileRegistryKey?.Dispose();
                }
            }
            else
            {
                // An existing entry keeps its own State, Flags and Sid; only its folder path is
                // set to the old profile's folder.
                Logger.ReportInfo(
                    "Updating existing profile [{0}] in registry",
                    profileSid
                );
                using var profileRegistryKey = profileListKey.OpenSubKey(
                    profileSid,
                    true
                );

                profileRegistryKey.SetValue(
                    "ProfileImagePath",
                    userHive.ProfileImagePath,
                    RegistryValueKind.ExpandString
                );
            }
        }


        /// <summary>
        /// Loads the old profile's main user hive under a name derived from the target SID and
        /// walks it; any exception is logged as a warning, and the caller still goes on to the
        /// classes hive.
        /// </summary>
        private void MigrateNormalHive(UserProfile userHive, string migrateToSidString,
            SecurityIdentifier migrateToSid, List<PathPattern> excludedKeys, MigrationMode migrationLevel)
        {
            try
            {
                // LoadUserHive reports the name of the loaded key under HKEY_USERS through
                // loadedHkcu; the returned handle is disposed when the method leaves, after the
                // walk.
                using var loadedMigrateFromSid = RegistryHive.LoadUserHive(
                    userHive,
                    RegistryHive.HiveType.User,
                    migrateToSidString,
                    true,
                    Logger,
                    out var loadedHkcu
                );
                // A null name means nothing was loaded, and this hive is skipped without a
                // message.
                if (loadedHkcu != null)
                    MigrateNormalMigrateFromSid(
                        loadedHkcu,
                        userHive.Sid,
                        migrateToSidString,
                        migrateToSid,
                        excludedKeys,
                        migrationLevel
                    );
            }
            catch (Exception ex)
            {
                Logger.ReportWarning(ex, "Error updating user hive");
            }
        }

        /// <summary>
        /// Loads the old profile's classes hive as HiveType.UserClasses and passes its key name on;
        /// exceptions are logged as warnings, so the caller continues with the next profile.
        /// </summary>
        private void MigrateClassesHive(UserProfile userHive, string migrateToSidString,
            SecurityIdentifier migrateToSid, List<PathPattern> excludedKeys, MigrationMode migrationLevel)
        {
            try
            {
                using var loaded = RegistryHive.LoadUserHive(
                    userHive,
                    RegistryHive.HiveType.UserClasses,
                    migrateToSidString,
                    true,
                    Logger,
                    out var loadedKey
                );
                if (loadedKey != null)
                    MigrateClassesMigrateFromSid(
                        loadedKey,
                        migrateToSid,
                        excludedKeys,
                        migrationLevel
                    );
            }
            catch (Exception ex)
            {
                Logger.ReportWarning(ex, "Error updating user classes hive");
            }
        }


        /// <summary>
        /// Processes the loaded classes hive: grants the target SID full control at the root and
        /// walks the tree; unlike the main hive, no steps follow the walk.
        /// </summary>
        private void MigrateClassesMigrateFromSid(
            string loadedKey,
            SecurityIdentifier migrateToSid,
            List<PathPattern> excludedKeys,
            MigrationMode migrationLevel
        )
        {
            // Opened with FullControl so the root's ACL can be read and rewritten.
            using var moveTo =
                Registry.Users.OpenSubKey(loadedKey, RegistryKeyPermissionCheck.ReadWriteSubTree,
                    RegistryRights.FullControl);
            if (moveTo == null)
            {
                Logger.ReportWarning("Could not load registry hive for {0}", loadedKey);
                return;
            }

            // Grants the target SID full control on the hive root, inherited by subkeys through
            // ContainerInherit, before the walk changes anything else.
            var moveToAc = moveTo.GetAccessControl();
            moveToAc.AddAccessRule(
                new RegistryAccessRule(
                    migrateToSid,
                    RegistryRights.FullControl,
                    InheritanceFlags.ContainerInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow
                )
            );
            moveTo.SetAccessControl(moveToAc);
            if (migrationLevel == MigrationMode.DoNotUpdate)
                return;

            Logger.ReportInfo("Setting access controls for the registry");
            // The walk starts with a null node name, so owner translation uses each key's current
            // owner; setPermissions is true for every mode but DoNotUpdate, and takeOwnership,
            // which removes old rules and translates owner and group, only for AddAndRemove.
            RecurseRegistryKeys(
                moveTo,
                null,
                excludedKeys,
                migrationLevel != MigrationMode.DoNotUpdate,
                migrationLevel == MigrationMode.AddAndRemove
            );
        }


        /// <summary>
        /// Main user hive: after the same root grant and walk as the classes hive, it refreshes
        /// file association hashes, marks the target SID for user runbooks and moves OneDrive sync
        /// roots from the old SID.
        /// </summary>
        private void MigrateNormalMigrateFromSid(string loadedHkcuMigrateFromSid, string migrateFromSid,
            string migrateToSidString,
            SecurityIdentifier migrateToSid, List<PathPattern> excludedKeys,
            MigrationMode migrationLevel)
        {
            using var loadedHkcuKey =
                Registry.Users.OpenSubKey(loadedHkcuMigrateFromSid,
                    RegistryKeyPermissionCheck.ReadWriteSubTree,
                    RegistryRights.FullControl);
            if (loadedHkcuKey == null)
            {
                Logger.ReportWarning("Could not load registry hive for {0}", migrateToSidString);
                return;
            }

            var moveToAc = loadedHkcuKey.GetAccessControl();
            moveToAc.AddAccessRule(
                new RegistryAccessRule(
                    migrateToSid,
                    RegistryRights.FullControl,
                    InheritanceFlags.ContainerInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow
                )
            );
            loadedHkcuKey.SetAccessControl(moveToAc);
            if (migrationLevel == MigrationMode.DoNotUpdate)
                return;

            Logger.ReportInfo("Setting access controls for the registry");
            RecurseRegistryKeys(
                loadedHkcuKey,
                null,
                excludedKeys,
                migrationLevel != MigrationMode.DoNotUpdate,
                migrationLevel == MigrationMode.AddAndRemove
            );

            Logger.ReportInfo("Refreshing the Hash on all File Type Associations");
            // Runs on the loaded hive after the ACL walk, given the target SID string.
            RegistryFileAssociationHash.RefreshUserFtaList(
                loadedHkcuMigrateFromSid,
                migrateToSidString,
                Logger
            );

            Logger.ReportInfo(
                "Marking the user profile as  being eligible for User Runbooks"
            );
            // Blocks until the target SID is recorded in the agent settings.
            agentSettings.AddUserToMigrate(migrateToSidString).Wait();


            Logger.ReportInfo("Updating user's sync root");
            // migrateFromSid is the old profile SID, so sync roots named for it are renamed for
            // the target SID.
            UpdateUserSyncRoot(migrateFromSid, migrateToSidString, migrateToSid);
        }

        /// <summary>
        ///     Ensure registry keys within the target directory are attributed to the new SID
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nodeName"></param>
        /// <param name="excludedKeys"></param>
        /// <param name="setPermissions"></param>
        /// <param name="takeOwnership"></param>
        private void RecurseRegistryKeys(
            RegistryKey node,
            string nodeName,
            List<PathPattern> excludedKeys,
            bool setPermissions,
            bool takeOwnership
        )
        {
            // Walks one key and its subtree. Patterns are matched against the full key name,
            // including the HKEY_USERS prefix, and a match skips this key and its whole subtree.
            if (excludedKeys.Any(f => ((Regex)f).IsMatch(node.Name))) return;

            // The key's own security is rewritten first, then each child in turn.
            TakeOwnershipAndSetPermissions(
                node,
                nodeName,
                setPermissions,
                takeOwnership
            );
            // Child names are captured once; each child is opened with only the listed rights
            // rather than full control.
            var subkeys = node.GetSubKeyNames();
            for (var i = 0; i < subkeys.Length; i++)
            {
                var subkey = subkeys[i];
                // Any exception while opening or walking the child, a null handle included, marks
                // it for the fallback.
                var failure = false;
                try
                {
                    using var subKeyNode =
                        node.OpenSubKey(
                            subkey,
                            RegistryKeyPermissionCheck.ReadWriteSubTree,
                            RegistryRights.QueryValues |
                            RegistryRights.SetValue |
                            RegistryRights.CreateSubKey |
                            RegistryRights.EnumerateSubKeys |
                            RegistryRights.Notify |
                            RegistryRights.ReadPermissions |
                            RegistryRights.ChangePermissions |
                            RegistryRights.TakeOwnership
                        );
                    RecurseRegistryKeys(subKeyNode, nodeName, excludedKeys, setPermissions, takeOwnership);
                }
                catch (Exception)
                {
                    failure = true;
                }

                // The fallback takes ownership of the child, walks it and then puts the previous
                // owner and rules back.
                if (failure) CarefullyOpenSubKey(node, subkey, nodeName, excludedKeys, setPermissions, takeOwnership);
            }
        }

        /// <summary>
        /// Walks a child that could not be opened normally: it saves the owner, makes the fixed SID
        /// S-1-5-18 owner with a full-control rule, walks the child, then restores the previous
        /// owner and rules. Failures are logged with the parent and child names.
        /// </summary>
        private void CarefullyOpenSubKey(
            RegistryKey node,
            string subkey,
            string nodeName,
            List<PathPattern> excludedKeys,
            bool setPermissions,
            bool takeOwnership
        )
        {
            try
            {
                // The owner is captured before it is changed so it can be restored after the walk.
                var currentOwner = GetKeyOwner(node, subkey);
                if (currentOwner != null)
                {
                    // replacedRules are the explicit rules for S-1-5-18 read before the temporary
                    // rule was added; ownershipTakenRule is that temporary rule.
                    var (replacedRules, ownershipTakenRule) = TakeOwnership(node, subkey);
                    using var subKeyNode =
                        node.OpenSubKey(
                            subkey,
                            RegistryKeyPermissionCheck.ReadWriteSubTree,
                            RegistryRights.QueryValues |
                            RegistryRights.SetValue |
                            RegistryRights.CreateSubKey |
                            RegistryRights.EnumerateSubKeys |
                            RegistryRights.Notify |
                            RegistryRights.ReadPermissions |
                            RegistryRights.ChangePermissions |
                            RegistryRights.TakeOwnership
                        );
                    // The walk runs while the temporary ownership and rule are in place, and it
                    // may itself translate the owner.
                    RecurseRegistryKeys(
                        subKeyNode,
                        nodeName,
                        excludedKeys,
                        setPermissions,
                        takeOwnership
                    );
                    // Reread after the walk because the walk may have changed owner, group and
                    // rules.
                    var registrySecurity = subKeyNode.GetAccessControl(
                        AccessControlSections.All
                    );

                    // The saved owner comes back only if S-1-5-18 still owns the key; an owner
                    // that the walk set is kept.
                    if (registrySecurity.GetOwner(typeof(SecurityIdentifier))?.Value == "S-1-5-18")
                        registrySecurity.SetOwner(
                            new SecurityIdentifier(
                                currentOwner
                            )
                        );

                    // Drops the temporary rule, re-adds the saved rules, then writes everything
                    // back in one call.
                    registrySecurity.RemoveAccessRule(ownershipTakenRule);
                    foreach (var rule in replacedRules)
                        registrySecurity.AddAccessRule(
                            rule
                        );

                    subKeyNode.SetAccessControl(registrySecurity);
                }
            }
            catch (Exception ex)
            {
                Logger.ReportWarning(
                    ex,
                    "TakeOwnership: Failed take ownership of {0}\\{1}",
                    node.Name,
                    subkey
                );
            }
        }

        /// <summary>
        /// Returns the child's owner SID string, or an empty string if no owner is reported; if
        /// reading fails, the hive name taken from the parent's path is used instead.
        /// </summary>
        private string GetKeyOwner(RegistryKey node, string subkey)
        {
            try
            {
                // Only ReadPermissions is requested, since only the owner section is read.
                using var subKeyNode =
                    node.OpenSubKey(subkey, RegistryKeyPermissionCheck.ReadSubTree,
                        RegistryRights.ReadPermissions);
                var accessControl = subKeyNode.GetAccessControl(
                    AccessControlSections.Owner
                );
                return accessControl.GetOwner(typeof(SecurityIdentifier))?.Value ?? "";
            }
            catch (Exception)
            {
                // Cuts out the segment after HKEY_USERS\: for a parent named
                // HKEY_USERS\Hive1\Software, IndexOf finds the backslash at 16, the length is 16 -
                // 11 = 5, and the result is Hive1. A parent that is the hive root itself has no
                // further backslash, and Substring then throws.
                return
                    node.Name.Substring(HKEY_USERS_Length,
                        node.Name.IndexOf('\\', HKEY_USERS_Length) - HKEY_USERS_Length);
            }
        }

        /// <summary>
        /// Makes S-1-5-18 the child's owner, then grants that SID full control through
        /// GrantCurrentUserFullPermissions and returns what the caller needs to undo the grant.
        /// </summary>
        private (List<RegistryAccessRule> replacedRules, RegistryAccessRule ownershipTakenRule)
            TakeOwnership(RegistryKey node, string subkey)
        {
            using var subKeyNodeForOwnership =
                node.OpenSubKey(subkey, RegistryKeyPermissionCheck.ReadWriteSubTree,
                    RegistryRights.TakeOwnership);
            // A security object read from the parent with no sections carries only the owner set
            // next, so writing it to the child changes just the owner.
            var replacementSecurity = node.GetAccessControl(AccessControlSections.None);
            // The fixed SID S-1-5-18, which CarefullyOpenSubKey later compares against to decide
            // whether to restore the saved owner.
            var currentUser = new SecurityIdentifier("S-1-5-18");
            replacementSecurity.SetOwner(currentUser);

            subKeyNodeForOwnership.SetAccessControl(replacementSecurity);

            return GrantCurrentUserFullPermissions(node, subkey, currentUser);
        }

        /// <summary>
        /// Writes the parent's access rules plus a FullControl rule for the given SID onto the
        /// child, and returns the parent's explicit rules for S-1-5-18 together with the new rule.
        /// </summary>
        private (List<RegistryAccessRule> replacedRules, RegistryAccessRule ownershipTakenRule)
            GrantCurrentUserFullPermissions(RegistryKey node, string subkey, SecurityIdentifier currentUser)
        {
            using var subKeyNode =
                node.OpenSubKey(subkey, RegistryKeyPermissionCheck.ReadWriteSubTree,
                    RegistryRights.ChangePermissions);
            // The rules written to the child start from the parent's access section, not from the
            // child's own.
            var replacementSecurity = node.GetAccessControl(AccessControlSections.Access);

            // Only explicit rules are collected (inherited ones are excluded), matched by SID
            // string.
            var ruleset = node.GetAccessControl(AccessControlSections.Access)
                .GetAccessRules(true, false, typeof(SecurityIdentifier)).OfType<RegistryAccessRule>()
                .Where(x => x.IdentityReference.Value == "S-1-5-18").ToList();

            var rule = new RegistryAccessRule(
                currentUser,
                RegistryRights.FullControl,
                InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow
            );
            replacementSecurity.AddAccessRule(
                rule
            );

            subKeyNode.SetAccessControl(
                replacementSecurity
            );
            // The caller removes rule again and re-adds ruleset once the child has been walked.
            return (ruleset, rule);
        }

        /// <summary>
        /// Rewrites one key's security: translates explicit access and audit rules, owner and group
        /// into one RegistrySecurity and writes it only when something changed. Any failure is
        /// logged, and the caller still goes on to the key's children.
        /// </summary>
        private void TakeOwnershipAndSetPermissions(
            RegistryKey node,
            string nodeName,
            bool setPermissions,
            bool takeOwnership
        )
        {
            try
            {
                // This full snapshot collects every change; the separate reads below supply the
                // explicit rules to iterate over.
                var registrySecurity = node.GetAccessControl(AccessControlSections.All);

                var accessRules = node
                    .GetAccessControl(AccessControlSections.Access)
                    .GetAccessRules(true, false, typeof(SecurityIdentifier));

                var needsFurtherWrites = UpdateAccessSecurity(
                    registrySecurity,
                    accessRules,
                    setPermissions,
                    takeOwnership
                );

                var auditSecurity = node
                    .GetAccessControl(AccessControlSections.Audit)
                    .GetAuditRules(true, false, typeof(SecurityIdentifier));

                needsFurtherWrites |= UpdateAuditSecurity(registrySecurity, auditSecurity, setPermissions, takeOwnership);
                needsFurtherWrites |= TakeOwnershipOfKnownEntity(registrySecurity, takeOwnership, nodeName);
                needsFurtherWrites |= SetGroup(registrySecurity, takeOwnership);

                // One write per key, and none when no rule, owner or group had a translation.
                if (needsFurtherWrites) node.SetAccessControl(registrySecurity);
            }
            catch (Exception ex)
            {
                Logger.ReportWarning(ex, "Failed to process [{0}]", node.Name);
            }
        }

        /// <summary>
        /// Translates the owner, or nodeName when one is given, and sets the result as owner; it
        /// does nothing unless takeOwnership is set.
        /// </summary>
        private bool TakeOwnershipOfKnownEntity(
            RegistrySecurity registrySecurity,
            bool takeOwnership,
            string overrideSid
        )
        {
            if (!takeOwnership) return false;

            // Both walks here start with a null nodeName, so the key's current owner is used.
            if (string.IsNullOrWhiteSpace(overrideSid))
                overrideSid = registrySecurity.GetOwner(typeof(SecurityIdentifier))?.Value ?? "";

            // Only SIDs that IsTranslatable accepts are looked up; the owner changes only when
            // Resolve returns a translation.
            if (SidStringValidator.IsTranslatable(overrideSid))
            {
                var translation = ObjectIdentityTranslationTracker.Resolve(overrideSid);
                if (translation != null)
                {
                    registrySecurity.SetOwner(
                        new SecurityIdentifier(translation)
                    );
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same steps as the owner translation, applied to the key's primary group; the group is
        /// kept when it is untranslatable or has no translation.
        /// </summary>
        private bool SetGroup(RegistrySecurity registrySecurity, bool takeOwnership)
        {
            if (!takeOwnership) return false;

            var group = registrySecurity.GetGroup(typeof(SecurityIdentifier))?.Value ?? "";
            if (takeOwnership)
                if (SidStringValidator.IsTranslatable(group))
                {
                    var translation = ObjectIdentityTranslationTracker.Resolve(group);
                    if (translation is not null)
                    {
                        registrySecurity.SetGroup(
                            new SecurityIdentifier(translation)
                        );
                        return true;
                    }
                }

            return false;
        }

        /// <summary>
        /// Translates explicit access rules whose SID IsTranslatable accepts and Resolve maps, and
        /// returns whether registrySecurity changed and needs writing.
        /// </summary>
        private bool UpdateAccessSecurity(
            RegistrySecurity registrySecurity,
            AuthorizationRuleCollection accessRules,
            bool setPermissions = false,
            bool takeOwnership = false
        )
        {
            // With neither flag set, the rules are left alone and no write is requested.
            if (!setPermissions && !takeOwnership) return false;

            var needsWrite = false;

            // accessRules came from a separate GetAccessControl call, so changing registrySecurity
            // inside the loop does not alter what is iterated.
            foreach (var ar in accessRules)
            {
                if (ar is not RegistryAccessRule rar) continue;
                var accessComponentSid = rar.IdentityReference.Value;
                if (!SidStringValidator.IsTranslatable(accessComponentSid)) continue;
                var newAcl = ObjectIdentityTranslationTracker.Resolve(accessComponentSid);
                if (newAcl == null) continue;
                // setPermissions adds a copy of the rule for the translated SID with the same
                // rights, flags and type; takeOwnership removes the original. Example: an Allow
                // ReadKey rule for old SID A, with A resolving to B, becomes an Allow ReadKey rule
                // for B alone under AddAndRemove, and rules for A and B side by side in the other
                // updating modes.
                if (setPermissions)
                {
                    needsWrite = true;
                    registrySecurity.AddAccessRule(
                        new RegistryAccessRule(
                            new SecurityIdentifier(newAcl),
                            rar.RegistryRights,
                            rar.InheritanceFlags,
                            rar.PropagationFlags,
                            rar.AccessControlType
                        )
                    );
                }

                if (takeOwnership)
                {
                    var result = registrySecurity.RemoveAccessRule(
                        rar
                    );
                    needsWrite = true;
                }
            }

            return needsWrite;
        }

        /// <summary>
        /// Mirror of UpdateAccessSecurity for explicit audit rules, copying AuditFlags in place of
        /// the access type.
        /// </summary>
        private bool UpdateAuditSecurity(
            RegistrySecurity registrySecurity,
            AuthorizationRuleCollection auditSecurity,
            bool setPermissions,
            bool takeOwnership
        )
        {
            if (!setPermissions && !takeOwnership) return false;

            var needsWrite = false;

            foreach (var ar in auditSecurity)
            {
                if (ar is not RegistryAuditRule rar) continue;
                var auditComponentSid = rar.IdentityReference.Value;
                if (!SidStringValidator.IsTranslatable(auditComponentSid)) continue;
                var newAcl = ObjectIdentityTranslationTracker.Resolve(auditComponentSid);
                if (newAcl == null) continue;
                if (setPermissions)
                {
                    needsWrite = true;
                    registrySecurity.AddAuditRule(
                        new RegistryAuditRule(
                            new SecurityIdentifier(newAcl),
                            rar.RegistryRights,
                            rar.InheritanceFlags,
                            rar.PropagationFlags,
                            rar.AuditFlags
                        )
                    );
                }

                if (takeOwnership)
                {
                    var result = registrySecurity.RemoveAuditRule(
                        rar
                    );
                    needsWrite = true;
                }
            }

            return needsWrite;
        }


        /// <summary>
        ///     Update the OneDrive sync roots in the registry to refer to the new user.
        /// </summary>
        /// <param name="oldUsername"></param>
        /// <param name="newUsername"></param>
        /// <param name="sidInstance"></param>
        private void UpdateUserSyncRoot(string oldUsername, string newUsername, SecurityIdentifier sidInstance)
        {
            // Opens the sync root parent writable; each subkey whose name holds oldUsername
            // between '!' separators is renamed to carry newUsername and gives sidInstance owner,
            // group and full control. Callers pass SID strings for both names.
            using var syncRootManagerParent = Registry.LocalMachine.OpenSubKey(
                OneDriveSyncRootRegistryKey,
                true
            );

            var syncRoots = syncRootManagerParent.GetSubKeyNames();
            for (var i = 0; i < syncRoots.Length; i++)
            {
                var syncRoot = syncRoots[i];
                // The '!' on both sides makes the match a whole segment: with old value A and new
                // value B, OneDrive!A!Personal becomes OneDrive!B!Personal, while
                // OneDrive!AB!Personal is not matched.
                if (syncRoot.Contains($@"OneDrive!{oldUsername}!", StringComparison.OrdinalIgnoreCase))
                {
                    var newName = syncRoot.Replace(
                        $@"OneDrive!{oldUsername}!",
                        $@"OneDrive!{newUsername}!",
                        StringComparison.OrdinalIgnoreCase
                    );
                    Logger.ReportInfo(
                        $"Updating OneDrive Sync Root from [{syncRoot}] to [{newName}]"
                    );
                    try
                    {
                        // The rename comes before the ACL change, so the security lands on the key
                        // under its new name; a failure in either step is logged, and the next
                        // sync root is tried.
                        RegistryAclHelper.RenameSubKey(
                            syncRootManagerParent,
                            syncRoot,
                            newName
                        );
                        using var syncRootManagerChild = syncRootManagerParent.OpenSubKey(
                            newName,
                            RegistryKeyPermissionCheck.ReadWriteSubTree,
                            RegistryRights.FullControl
                        );
                        var acl = syncRootManagerChild.GetAccessControl(AccessControlSections.All);
                        acl.SetOwner(sidInstance);
                        acl.SetGroup(sidInstance);
                        // ContainerInherit and ObjectInherit let this grant flow down to the key's
                        // subkeys.
                        acl.AddAccessRule(
                            new RegistryAccessRule(
                                sidInstance,
                                RegistryRights.FullControl,
                                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                PropagationFlags.None,
                                AccessControlType.Allow
                            )
                        );
                        syncRootManagerChild.SetAccessControl(acl);
                    }
                    catch (Exception ex)
                    {
                        Logger.ReportWarning(
                            ex,
                            $"Error updating sync root folder [{syncRootManagerParent.Name}\\{syncRoot}] to [{syncRootManagerParent.Name}\\{newName}]"
                        );
                    }
                }
            }
        }


        /// <summary>
        ///     This process is based around migrating the IdentityStore hive.
        /// </summary>
        private void MigrateIdentityStore()
        {
            // Opens the machine IdentityStore tree with full control and translates it
            // recursively; if the key does not exist, a warning is logged and the step is skipped.
            Logger.ReportInfo("Migrating the IdentityStore");
            using var identityStoreKey = Registry.LocalMachine.OpenSubKey(
                IdentityStoreSubKey,
                RegistryKeyPermissionCheck.ReadWriteSubTree,
                RegistryRights.FullControl
            );

            if (identityStoreKey == null)
            {
                Logger.ReportWarning("Could not open the IdentityStore key");
                return;
            }

            // subkeys true limits renames and value rewrites to cases where both the original and
            // the translation are SIDs.
            RecursiveMigrateIdentityStore(identityStoreKey, true);
        }

        /// <summary>
        /// Depth-first over the tree: each child is fully processed, its own children and values
        /// included, before its name is translated and the key possibly renamed. This key's values
        /// are handled last.
        /// </summary>
        private void RecursiveMigrateIdentityStore(
            RegistryKey identityStoreKey,
            bool subkeys
        )
        {
            var irregularKeys = identityStoreKey.GetSubKeyNames();
            for (var i = 0; i < irregularKeys.Length; i++)
            {
                var irregularKey = irregularKeys[i];
                try
                {
                    using var childKey = identityStoreKey.OpenSubKey(
                        irregularKey,
                        RegistryKeyPermissionCheck.ReadWriteSubTree,
                        RegistryRights.FullControl
                    );

                    if (childKey == null)
                        continue; // If we can't read the value, then we can't action it.

                    // Recursing first means the child's contents are already translated when
                    // RenameKey moves it.
                    RecursiveMigrateIdentityStore(childKey, subkeys);

                    var newSid = ObjectIdentityTranslationTracker.Resolve(irregularKey);
                    // With subkeys false, any resolved translation applies; with true, both names
                    // must pass IsSid. If a key already exists under the translated name, the old
                    // key is only logged and left in place.
                    if (newSid != null && (!subkeys || SidStringValidator.IsSid(newSid) && SidStringValidator.IsSid(irregularKey)))
                        if (RegistryAclHelper.SubKeyExists(identityStoreKey, newSid))
                        {
                            Logger.ReportInfo(
                                $"Existing Key found for KEY CHANGE NewSid:[{newSid}] Path:[{childKey.Name}]"
                            );
                        }
                        else
                        {
                            Logger.ReportInfo(
                                $"KEY CHANGE NewSid:[{newSid}] Path:[{childKey.Name}]"
                            );
                            RegistryAclHelper.RenameKey(childKey, newSid);
                        }
                }
                catch (Exception ex)
                {
                    // Failures on a child named Providers are skipped without a warning; any other
                    // failure is logged, and the loop moves on to the next child.
                    if (irregularKey.Equals("Providers", StringComparison.OrdinalIgnoreCase)) continue;
                    Logger.ReportWarning(
                        ex,
                        "Error migrating identity store, key [{0}\\{1}]",
                        identityStoreKey.Name,
                        irregularKey
                    );
                }
            }

            RecursiveMigrateIdentityStoreValues(identityStoreKey, subkeys);
        }

        /// <summary>
        /// Translates the string values of one key, first the data and then the value name, under
        /// the same SID rule as the key names; values whose data is not a single string read as
        /// null and are skipped.
        /// </summary>
        private void RecursiveMigrateIdentityStoreValues(
            RegistryKey identityStoreKey,
            bool subkeys
        )
        {
            var keyNames = identityStoreKey.GetValueNames();
            var rr = keyNames;
            for (var i = 0; i < rr.Length; i++)
            {
                var name = rr[i];
                var value = identityStoreKey.GetValue(name) as string;
                if (value != null)
                {
                    var newName = ObjectIdentityTranslationTracker.Resolve(value);

                    if (newName != null && (!subkeys || SidStringValidator.IsSid(newName) && SidStringValidator.IsSid(value)))
                    {
                        Logger.ReportInfo(
                            $"VALUE CHANGE NewSid:[{newName}] for Name:[{name}] Value:[{value}] Path:[{identityStoreKey.Name}]"
                        );
                        identityStoreKey.SetValue(name, newName);
                    }

                    // The name is looked up separately from the data.
                    newName = ObjectIdentityTranslationTracker.Resolve(name);

                    if (newName != null && (!subkeys || SidStringValidator.IsSid(newName) && SidStringValidator.IsSid(name)))
                    {
                        Logger.ReportInfo(
                            $"NAME CHANGE NewSid:[{newName}] for Name:[{name}] Path:[{identityStoreKey.Name}]"
                        );
                        // A value is renamed by writing under the new name and then deleting the
                        // old one; DeleteValue with false ignores a missing name. The data written
                        // is the string read at the top of the loop.
                        identityStoreKey.SetValue(newName, value);
                        identityStoreKey.DeleteValue(name, false);
                    }
                }
            }
        }
    }
}
