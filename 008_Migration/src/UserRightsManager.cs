/*
 * Uses the Windows LSA policy API to copy user right assignments from source account SIDs to
 * resolved target SIDs, and to deny local and Remote Desktop logon to migrating accounts for the
 * length of a migration. Begin records which accounts already hold the two deny-logon rights into
 * the runbook, then adds both rights to each translated user's original and new SID. Complete
 * reads those records back, translates them for the permission update phase, and makes the current
 * holders of each deny right match. ApplyApproval builds a per-SID map of rights from known and
 * system-reported privilege names, adds each source's rights to its resolved target, and in
 * AddAndRemove mode strips the source. Each public entry opens its own policy handle with
 * OpenPolicy and closes it in a finally block, and native strings allocated with
 * StringToHGlobalUni are released by FreeUnicodeStrings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using static LsaNative;

namespace Migration
{
    internal class UserRightsManager : IStateWriter
    {
        /// <summary>
        /// Supplies the per-runbook user translations, each pairing an original SID with a new SID,
        /// that Begin denies logon to.
        /// </summary>
        readonly IAccountProvider accountProvider;
        /// <summary>
        /// Supplies the original-to-new SID mapping that TranslateAccounts applies when restoring
        /// the deny-logon rights.
        /// </summary>
        readonly IAgentSettings agentSettings;

        public UserRightsManager(IAccountProvider provider, IAgentSettings settings)
        {
            accountProvider = provider;
            agentSettings = settings;
        }


        // There is no good way to get a list of all LSA privileges so I had to create a list myself
        static readonly List<string> KnownPrivileges = new List<string>
        {
            "SeTrustedCredManAccessPrivilege", // Credential Manager: Access Credential Manager as a trusted
            "SeNetworkLogonRight", // Access this computer from the network
            "SeTcbPrivilege", // Act as part of the operating system
            "SeMachineAccountPrivilege", // Add workstations to domain
            "SeIncreaseQuotaPrivilege", // Adjust memory quotas for a process
            "SeInteractiveLogonRight", // Allow log on locally
            "SeRemoteInteractiveLogonRight", // Allow log on through Remote Desktop Services
            "SeBackupPrivilege", // Back up files and directories
            "SeChangeNotifyPrivilege", // Bypass traverse checking
            "SeSystemtimePrivilege", // Change the system time
            "SeTimeZonePrivilege", // Change the time zone
            "SeCreatePagefilePrivilege", // Create a pagefile
            "SeCreateTokenPrivilege", // Create a token object
            "SeCreateGlobalPrivilege", // Create global objects
            "SeCreatePermanentPrivilege", // Create permanent shared objects
            "SeCreateSymbolicLinkPrivilege", // Create symbolic links
            "SeDebugPrivilege", // Debug programs
            "SeDenyNetworkLogonRight", // Deny access to this computer from the network
            "SeDenyBatchLogonRight", // Deny log on as a batch job
            "SeDenyServiceLogonRight", // Deny log on as a service
            "SeDenyInteractiveLogonRight", // Deny log on locally
            "SeDenyRemoteInteractiveLogonRight", // Deny log on through Remote Desktop Services
            "SeEnableDelegationPrivilege", // Enable computer and user accounts to be trusted for delegation
            "SeRemoteShutdownPrivilege", // Force shutdown from a remote system
            "SeAuditPrivilege", // Generate security audits
            "SeImpersonatePrivilege", // Impersonate a client after authentication
            "SeIncreaseWorkingSetPrivilege", // Increase a process working set
            "SeIncreaseBasePriorityPrivilege", // Increase scheduling priority
            "SeLoadDriverPrivilege", // Load and unload device drivers
            "SeLockMemoryPrivilege", // Lock pages in memory
            "SeBatchLogonRight", // Log on as a batch job
            "SeServiceLogonRight", // Log on as a service
            "SeSecurityPrivilege", // Manage auditing and security log
            "SeRelabelPrivilege", // Modify an object label
            "SeSystemEnvironmentPrivilege", // Modify firmware environment values
            "SeDelegateSessionUserImpersonatePrivilege", // Obtain an impersonation token for another user in the same session
            "SeManageVolumePrivilege", // Perform volume maintenance tasks
            "SeProfileSingleProcessPrivilege", // Profile single process
            "SeSystemProfilePrivilege", // Profile system performance
            "SeUndockPrivilege", // Remove computer from docking station
            "SeAssignPrimaryTokenPrivilege", // Replace a process level token
            "SeRestorePrivilege", // Restore files and directories
            "SeShutdownPrivilege", // Shut down the system
            "SeSyncAgentPrivilege", // Synchronize directory service data
            "SeTakeOwnershipPrivilege" // Take ownership of files or other objects
        };
        /// <summary>
        /// The two deny lists are stored and NotifySaved is called before any right is changed, so
        /// the stored lists hold the state from before this method's own additions.
        /// </summary>
        public void Begin(Runbook runbook, ILoggingContext log)
        {
            log.ReportInfo("Preventing migrating users from logging in");
            // OpenPolicy logs its own failure and returns IntPtr.Zero, in which case nothing is
            // stored or changed.
            IntPtr policyHandle = OpenPolicy(log);
            if (policyHandle == IntPtr.Zero) return;

            try
            {
                // Stash the old state so that we can restore it after the migration
                var deniedInteractive =
                    GetAccountsWithRight(policyHandle, "SeDenyInteractiveLogonRight",
                        log);
                var deniedRemoteInteractive =
                    GetAccountsWithRight(policyHandle, "SeDenyRemoteInteractiveLogonRight",
                        log);

                // The values stored here are HashSets, but Complete reads them back with an `as
                // JArray` cast, so they are only recovered if they come back as JSON arrays; any
                // other type yields an empty list there.
                runbook.SavedSettings["DenyInteractiveLogon"] = deniedInteractive;
                runbook.SavedSettings["DenyRemoteInteractiveLogon"] = deniedRemoteInteractive;
                runbook.NotifySaved();

                // Both SIDs of each translation are denied, and DenyLogon skips a null or empty
                // SID, so a translation without a new SID only affects the original account.
                foreach (var user in accountProvider.BuildTranslations(runbook, log))
                {
                    log.SetScope(user.OriginalSid);
                    DenyLogon(user.OriginalSid, deniedInteractive, deniedRemoteInteractive, policyHandle, log);
                    DenyLogon(user.NewSid, deniedInteractive, deniedRemoteInteractive, policyHandle, log);
                    log.SetScope(string.Empty);
                }
            }
            catch (Exception ex)
            {
                // An exception here stops the remaining users from being processed; deny rights
                // already added stay in place until Complete runs.
                log.ReportError(ex, "Unexpected error preventing users from logging in.");
            }
            finally
            {
                log.SetScope(string.Empty);
                LsaClose(policyHandle);
            }
        }

        /// <summary>
        /// Membership is checked against the snapshot taken at the start of Begin, so a SID that
        /// was denied beforehand is not added again and, since Complete restores the snapshot,
        /// keeps its deny right afterwards. A SID seen twice in one run is not in the snapshot and
        /// reaches AddRights again.
        /// </summary>
        private void DenyLogon(string sid,
            HashSet<string> deniedInteractive, HashSet<string> deniedRemoteInteractive,
            IntPtr policyHandle, ILoggingContext log)
        {
            if (string.IsNullOrEmpty(sid)) return;

            try
            {
                // Each right goes through its own AddRights call, which returns false on failure
                // instead of throwing, so a failure on the first right does not prevent the second
                // and the info line is logged only for rights that were added.
                if (!deniedInteractive.Contains(sid))
                {
                    if (AddRights(sid,
                            ["SeDenyInteractiveLogonRight"], policyHandle,
                            log))
                        log.ReportInfo(
                            "Added User to Deny Interactive Login: {0}", sid);
                }

                if (!deniedRemoteInteractive.Contains(sid))
                {
                    if (AddRights(sid,
                            ["SeDenyRemoteInteractiveLogonRight"], policyHandle,
                            log))
                        log.ReportInfo(
                            "Added User to Deny Remote Interactive Login: {0}",
                            sid);
                }
            }
            catch (Exception ex)
            {
                // Exceptions such as a failed SID conversion are logged here, and Begin continues
                // with the next SID.
                log.ReportError(ex,
                    "Unexpected while preventing user '{0}' from logging in.", sid);
            }
        }

        public void Complete(Runbook runbook,
            ILoggingContext log)
        {
            log.ReportInfo("Restoring the user's ability to log in");
            IntPtr policyHandle = OpenPolicy(log);
            if (policyHandle == IntPtr.Zero) return;
            try
            {
                var request = runbook.SavedSettings["DenyInteractiveLogon"] as JArray;
                // Each JSON element is cast to a string, and a missing array becomes an empty
                // list. RestoreRight only skips null, so an empty list leads to every account that
                // currently holds the right being removed from it.
                var deniedInteractive = request?.Select(token => (string)token).ToList() ?? [];
                var request1 = runbook.SavedSettings["DenyRemoteInteractiveLogon"] as JArray;
                var deniedRemoteInteractive = request1?.Select(token => (string)token).ToList() ?? [];

                // Each RestoreRight call reads the current holders of its own right, so the two
                // rights are reconciled independently.
                RestoreRight(deniedInteractive, runbook,
                    "SeDenyInteractiveLogonRight", policyHandle,
                    log);
                RestoreRight(deniedRemoteInteractive, runbook,
                    "SeDenyRemoteInteractiveLogonRight", policyHandle,
                    log);
            }
            catch (Exception ex)
            {
                log.ReportError(ex, "Unexpected error restoring the users ability to log in.");
            }
            finally
            {
                LsaClose(policyHandle);
            }
        }

        /// <summary>
        /// Makes the set of holders of the right equal to the translated saved list by adding
        /// missing accounts and removing extra ones. Example: saved {A}, mapping A→A2 in
        /// AddAndRemove mode, current holders {A, B}: the expected set is {A2}, so A2 is added and
        /// A and B are removed.
        /// </summary>
        private void RestoreRight(List<string> originalAccounts,
            Runbook runbook, string right,
            IntPtr policyHandle, ILoggingContext log)
        {
            if (originalAccounts == null) return;
            var expectedAccounts =
                TranslateAccounts(originalAccounts, runbook);

            // The current holders are read once before any change, so the removal loop only looks
            // at accounts that held the right before this call.
            var currentAccounts = GetAccountsWithRight(policyHandle, right, log);

            // Only changes the log text, inserting "Remote " for the Remote Desktop right.
            var remoteLabel = right == "SeDenyRemoteInteractiveLogonRight" ? "Remote " : string.Empty;

            foreach (var account in expectedAccounts)
            {
                if (!currentAccounts.Contains(account))
                {
                    log.ReportInfo("Adding User to Deny {0}Interactive Login: {1}", remoteLabel,
                        account);
                    // The result of AddRights is not checked here; a failure shows up only through
                    // the error AddRights logs.
                    AddRights(account,
                        [right], policyHandle,
                        log);
                }
            }

            // expectedAccounts is a List, so each Contains check below scans it from the start.
            foreach (var co in currentAccounts)
            {
                if (!expectedAccounts.Contains(co))
                {
                    log.ReportInfo("Removing User from Deny {0}Interactive Login: {1}", remoteLabel,
                        co);
                    RemoveRight(co, right, policyHandle,
                        log);
                }
            }
        }

        /// <summary>
        /// Returns the saved list unchanged when there is no permission update phase or it is
        /// DoNotUpdate. Otherwise mapped SIDs are replaced in AddAndRemove mode, or kept alongside
        /// their new SID in any other mode, and unmapped SIDs are kept. Example: [A, B] with A→A2
        /// gives {A2, B} in AddAndRemove mode and {A2, A, B} otherwise. The HashSet drops
        /// duplicates.
        /// </summary>
        List<string> TranslateAccounts(List<string> originalAccounts,
            Runbook runbook)
        {
            var permissionTask = runbook.GetPhase<PermissionUpdateTask>();
            if (permissionTask == null || permissionTask.PermissionUpdateType == MigrationMode.DoNotUpdate) return originalAccounts;
            var replaceOriginal = permissionTask.PermissionUpdateType == MigrationMode.AddAndRemove;

            var translated = new HashSet<string>();
            var sidMappings = agentSettings.GetMigratedUsersMapping();

            foreach (var account in originalAccounts)
            { 
                if(sidMappings.TryGetValue(account, out var new_name))
                {
                    translated.Add(new_name);
                    if (!replaceOriginal) translated.Add(account);
                }
                else
                {
                    translated.Add(account);
                }
            }

            return translated.ToList();
        }

        /// <summary>
        /// For every SID that holds at least one right, resolves a target SID, adds all of the
        /// source's rights to it in one call, and only after that call succeeds and in AddAndRemove
        /// mode removes the source's rights. A failed copy therefore never strips the source.
        /// </summary>
        public void ApplyApproval(MigrationMode mode,
            IDocumentRepository repository,
            ILoggingContext log)
        {
            log.ReportInfo("Migrating User Right Assignments");
            var policyHandle = OpenPolicy(log);
            if (policyHandle == IntPtr.Zero) return;

            try
            {
                var rightsByAccount = GetRightsByAccount(policyHandle,
                    log);
                // The map is built once before the loop, so removals made during the loop do not
                // change which accounts are visited or which rights they carry.
                foreach (var (sourceSid, rights) in
                         rightsByAccount)
                {
                    // Each account has its own try block, so an exception for one source is logged
                    // and the loop moves on to the next.
                    try
                    {
                        string targetSid = repository.Resolve(sourceSid);
                        if (targetSid == null) continue;
                        log.SetScope(targetSid);
                        if (MigrateRights(targetSid, rights.ToList(), policyHandle, log))
                        {
                            // RemoveAllRights removes every right the source holds, not only the
                            // ones collected in the map, and its failure is only logged, so the
                            // success message below is still written.
                            if (mode == MigrationMode.AddAndRemove) RemoveAllRights(sourceSid, policyHandle, log);
                            log.ReportInfo("Migrated User Right Assignments from {0} to {1}", sourceSid, targetSid);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.ReportError(ex, "Unexpected error migrating local rights for {0}.", sourceSid);
                    }

                    // The `continue` on a null target skips this reset, but the scope has not been
                    // set for that account at that point.
                    log.SetScope(string.Empty);
                }
            }
            catch (Exception ex)
            {
                log.ReportError(ex, "Unexpected error migrating local rights.");
            }
            finally
            {
                log.SetScope(string.Empty);
                LsaNative.LsaClose(policyHandle);
            }
        }

        /// <summary>
        /// The AllRights argument is true and the list is empty, so LSA removes every right
        /// assigned to the SID instead of a named subset.
        /// </summary>
        private void RemoveAllRights(string sid,
            IntPtr policyHandle, ILoggingContext log)
        {
            byte[] binarySid = SidStringValidator.ToBinarySid(sid);
            uint result =
                LsaRemoveAccountRights(policyHandle,
                    binarySid, true, [], 0);
            // Converts the NTSTATUS result to a Win32 error code, where zero means success; any
            // other code is logged in hex.
            long errorCode = LsaNtStatusToWinError(result);

            if (errorCode != 0)
                log.ReportError("LsaRemoveAccountRights failed with: 0x{0}",
                    errorCode.ToString("X"));
        }

        /// <summary>
        /// Inverts one account list per privilege name into one rights set per SID, with one LSA
        /// query per name. Example: SeBackupPrivilege held by S1 and S2 and SeServiceLogonRight
        /// held by S1 gives {S1: {SeBackupPrivilege, SeServiceLogonRight}, S2:
        /// {SeBackupPrivilege}}. After an exception the partly filled map is returned and
        /// ApplyApproval migrates what it contains.
        /// </summary>
        private Dictionary<string, HashSet<string>> GetRightsByAccount(
            IntPtr policyHandle, ILoggingContext log)
        {
            var rightsByAccount = new Dictionary<string, HashSet<string>>();
            var privileges = EnumeratePrivileges(policyHandle, log);

            try
            {
                foreach (var privilege in privileges)
                {
                    var accounts = GetAccountsWithRight(policyHandle,
                        privilege, log);

                    foreach (var account in accounts)
                    {
                        // Only strings the validator accepts become keys, so only those reach
                        // Resolve and ToBinarySid in ApplyApproval.
                        if (SidStringValidator.IsSid(account))
                        {
                            if (!rightsByAccount.TryGetValue(account,
                                    out HashSet<string> accountRights))
                            {
                                accountRights = [];
                                rightsByAccount[account] = accountRights;
                            }

                            accountRights.Add(privilege);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ReportError(ex,
                    "Unexpected error getting all current privileges for objects");
            }

            return rightsByAccount;
        }

        /// <summary>
        /// Sends the whole rights list in one LsaAddAccountRights call, and that call's single
        /// status decides the return value ApplyApproval uses to decide whether the source may be
        /// stripped.
        /// </summary>
        bool MigrateRights(string sid, List<string> rights,
            IntPtr policyHandle, ILoggingContext log)
        {
            // The semantics from LsaAddAccountRights is that any privileges that are currently not assigned 
            // to the account, are added. If the privilege is already assigned the call does not fail

            byte[] binarySid =
                SidStringValidator.ToBinarySid(sid);
            // Length is in bytes without the terminator and MaximumLength includes it. Example:
            // "SeBackupPrivilege" has 17 characters, giving Length 34 and MaximumLength 36.
            var userRights = new LsaUnicodeString[rights.Count];

            for (int i = 0; i < rights.Count; i++)
            {
                userRights[i] = new LsaUnicodeString();
                var right = rights[i];
                userRights[i].Buffer = Marshal.StringToHGlobalUni(right);
                userRights[i].Length = (ushort)(right.Length * sizeof(char));
                userRights[i].MaximumLength = (ushort)((right.Length + 1) * sizeof(char));
            }

            uint result = LsaAddAccountRights(policyHandle, binarySid,
                userRights, (uint)userRights.Length);
            long errorCode = LsaNtStatusToWinError(result);

            // The native strings are freed after the LSA call and before the status is checked, so
            // they are released whether the call succeeded or failed.
            FreeUnicodeStrings(userRights);

            if (errorCode != 0)
            {
                log.ReportError("LsaAddAccountRights failed with: 0x{0}", errorCode.ToString("X"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pages through LsaEnumeratePrivileges using enumerationContext until
        /// STATUS_NO_MORE_ENTRIES is returned. On an error status it logs and stops, and still
        /// returns the known names plus whatever pages were already read.
        /// </summary>
        private HashSet<string> EnumeratePrivileges(IntPtr policyHandle,
            ILoggingContext log)
        {
            IntPtr enumerationContext = IntPtr.Zero;
            // Starting from the known list and adding into a HashSet means a name that is both
            // known and reported by LSA is queried only once later.
            var privileges = new HashSet<string>(KnownPrivileges);

            long statusCode;
            while (true)
            {
                uint count;

                var status = LsaEnumeratePrivileges(policyHandle,
                    ref enumerationContext, out IntPtr buffer, 256, out count);

                // STATUS_NO_MORE_ENTRIES = 0x8000001a
                if (status == 0x8000001a)
                {
                    break;
                }

                // Casting to int makes codes with the top bit set negative, so they are treated as
                // errors. STATUS_NO_MORE_ENTRIES also has that bit set, which is why it is checked
                // first.
                statusCode = (int)status;

                if (statusCode < 0)
                {
                    log.ReportError("Could not enumerate all the LSA Privileges. Error code {0}", LsaNtStatusToWinError(status).ToString("X"));
                    break;
                }

                // The buffer holds count consecutive LsaEnumerationInformation structures, walked
                // by adding the structure size to the pointer.
                IntPtr current = buffer;
                for (var i = 0;
                     i < count;
                     i++)
                {
                    var privilegeInfo = Marshal
                        .PtrToStructure<LsaEnumerationInformation>(current);
                    // Name.Length is a byte count and the native name is not relied on to be
                    // null-terminated, so the byte count divided by sizeof(char) is copied; 34
                    // bytes gives 17 characters.
                    char[] nameChars = new char[privilegeInfo.Name.Length / sizeof(char)];
                    Marshal.Copy(privilegeInfo.Name.Buffer, nameChars, 0, (int)privilegeInfo.Name.Length / sizeof(char));
                    string privilegeName = new(nameChars, 0, privilegeInfo.Name.Length / sizeof(char));
                    privileges.Add(privilegeName);
                    current = (IntPtr)((long)current + Marshal.SizeOf(typeof(LsaEnumerationInformation)));
                }

                // Each page is freed after its names have been copied into managed strings, so
                // nothing refers to the buffer afterwards. The returned status is not checked.
                status = LsaFreeMemory(buffer);

            }

            return privileges;
        }

        /// <summary>
        /// Returns the string SIDs of every account holding the right. STATUS_NO_MORE_ENTRIES means
        /// no account holds it and yields an empty set, and an error status is logged and also
        /// yields an empty set.
        /// </summary>
        private HashSet<string> GetAccountsWithRight(IntPtr policyHandle, string right,
            ILoggingContext log)
        {

            LsaUnicodeString[] userRights =
            [
                new LsaUnicodeString()
            ];

            userRights[0].Buffer = Marshal.StringToHGlobalUni(right);
            userRights[0].Length = (ushort)(right.Length * sizeof(char));
            userRights[0].MaximumLength = (ushort)((right.Length + 1) * sizeof(char));
            var accounts = new HashSet<string>();

            uint status =
                LsaEnumerateAccountsWithUserRight(policyHandle, userRights, out IntPtr buffer, out int count);

            // STATUS_NO_MORE_ENTRIES = 0x8000001a
            if (status == 0x8000001a)
            {
                return accounts;
            }

            long statusCode = (long)status;

            if (statusCode < 0)
            {
                log.ReportError("Could not enumerate all accounts for privilege {0}. Error code {1}", right,
                    LsaNtStatusToWinError(status).ToString("X"));
                return accounts;
            }

            // The buffer holds count consecutive LsaAccountInformation structures, each carrying a
            // pointer to a binary SID.
            IntPtr current = buffer;
            for (int i = 0; i < count; i++)
            {

                LsaAccountInformation accountInfo = Marshal.PtrToStructure<LsaAccountInformation>(current);

                // Get pointer to SID, convert to SID string, and then convert to a string
                if (ConvertSidToStringSid(accountInfo.Sid, out IntPtr sidString))
                {
                    // The string comes from ConvertSidToStringSid, which allocates it with
                    // LocalAlloc, so it is released with LocalFree once it has been copied.
                    string sid = Marshal.PtrToStringAuto(sidString);

                    if (!string.IsNullOrEmpty(sid))
                    {
                        accounts.Add(sid);
                    }

                    LocalFree(sidString);
                }

                current = (IntPtr)((long)current + Marshal.SizeOf(typeof(LsaAccountInformation)));
            }

            // The enumeration buffer is released before the request string, and both are released
            // only on the success path.
            status = LsaFreeMemory(buffer);

            FreeUnicodeStrings(userRights);

            return accounts;
        }

        /// <summary>
        /// An empty system name opens the policy on the local computer, and the object attributes
        /// are left zeroed. On failure it logs at info level and returns IntPtr.Zero, which each
        /// caller checks before using the handle.
        /// </summary>
        private IntPtr OpenPolicy(ILoggingContext log)
        {
            LsaUnicodeString systemName = default;
            systemName.Buffer = IntPtr.Zero; // object name
            systemName.Length = 0; // object length
            systemName.MaximumLength = 0; // object maximum length

            const int access = 0x1FFF;

            LsaObjectAttributes objectAttributes = default;
            objectAttributes.Length = 0; // length of LSA_OBJECT_ATTRIBUTES
            objectAttributes.RootDirectory = IntPtr.Zero; // root directory
            objectAttributes.Attributes = 0; // object attributes
            objectAttributes.SecurityDescriptor = IntPtr.Zero; // security descriptor
            objectAttributes.SecurityQualityOfService = IntPtr.Zero; // security quality of service
            var result = LsaOpenPolicy(ref systemName, ref objectAttributes,
                access, out IntPtr policyHandle);

            long errorCode = LsaNtStatusToWinError(result);

            if (errorCode != 0)
            {
                log.ReportInfo("OpenPolicy failed: 0x{0}", errorCode.ToString("X"));
                return IntPtr.Zero;
            }

            return policyHandle;
        }

        /// <summary>
        /// Has the same body as MigrateRights. Its boolean result tells DenyLogon whether to log
        /// that the right was added.
        /// </summary>
        private bool AddRights(string sid, List<string> rights,
            IntPtr policyHandle, ILoggingContext log)
        {
            // The semantics from LsaAddAccountRights is that any privileges that are currently not assigned 
            // to the account, are added. If the privilege is already assigned the call does not fail

            byte[] binarySid = SidStringValidator.ToBinarySid(sid);
            var userRights = new LsaUnicodeString[rights.Count];

            for (int i = 0; i < rights.Count; i++)
            {
                userRights[i] = new LsaUnicodeString();
                var right = rights[i];
                userRights[i].Buffer = Marshal.StringToHGlobalUni(right);
                userRights[i].Length = (ushort)(right.Length * sizeof(char));
                userRights[i].MaximumLength = (ushort)((right.Length + 1) * sizeof(char));
            }

            uint result = LsaAddAccountRights(
                policyHandle,
                binarySid,
                userRights,
                (uint)userRights.Length);
            long errorCode = LsaNtStatusToWinError(result);

            FreeUnicodeStrings(userRights);

            if (errorCode != 0)
            {
                log.ReportError("LsaAddAccountRights failed with: 0x{0}", errorCode.ToString("X"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// AllRights is false, so only the named right is removed. Failure is logged but not
        /// returned, so RestoreRight carries on with the remaining accounts.
        /// </summary>
        private void RemoveRight(string sid, string right,
            IntPtr policyHandle, ILoggingContext log)
        {
            byte[] binarySid = SidStringValidator.ToBinarySid(sid);
            var userRights = new LsaUnicodeString[1];
            userRights[0].Buffer = Marshal.StringToHGlobalUni(right);
            userRights[0].Length = (ushort)(right.Length * sizeof(char));
            userRights[0].MaximumLength = (ushort)((right.Length + 1) * sizeof(char));

            uint result =
                LsaRemoveAccountRights(policyHandle, binarySid,
                    false, userRights, 1);

            long errorCode = LsaNtStatusToWinError(result);

            FreeUnicodeStrings(userRights);

            if (errorCode != 0)
                log.ReportError("LsaRemoveAccountRights failed with: 0x{0}", errorCode.ToString("X"));
        }

        /// <summary>
        /// Frees each non-zero Buffer with FreeHGlobal, matching StringToHGlobalUni. The array is
        /// not changed and Buffer is not reset, so it must be called at most once per array.
        /// </summary>
        void FreeUnicodeStrings(LsaUnicodeString[] strings)
        {
            var items = strings;
            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i];
                if (item.Buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(item.Buffer);
                }
            }
        }
    }
}
