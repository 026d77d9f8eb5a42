/*
 * Backs up the members of every local group as SID strings to a JSON file and later restores them
 * by re-adding each member under a translated SID. WriteRecord builds the map of group name to
 * member SIDs and writes it. WriteRecordBatch reads that map back, asks the injected
 * IPackageCatalog to map old SIDs to new ones, re-reads current membership and passes each
 * backed-up group to ProcessLocalGroup. The backup must be written before the restore runs, and
 * both use the path from GetBackupFilePath. Errors are logged and never reach the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Migration;

internal class LocalGroupMigrator : IRecordWriter
{
    private readonly FileStore _diskManager;
    /// <summary>
    /// Used only during restore, to translate the backed-up member SIDs into their replacement
    /// SIDs.
    /// </summary>
    private readonly IPackageCatalog _remoteExecutor;

    public LocalGroupMigrator(FileStore diskManager, IPackageCatalog remoteExecutor)
    {
        _diskManager = diskManager;
        _remoteExecutor = remoteExecutor;
    }

    public void WriteRecord(Runbook call, ILoggingContext loggerService)
    {
        loggerService.ReportInfo("Start backing up local group members.");
        try
        {
            var groupMemberMap = GetAllLocalGroupMembers(loggerService);
            loggerService.ReportInfo("Backing up All Local Group Members to file");
            // Groups whose members could not be read are absent from the map, so they are not
            // restored later.
            _diskManager.WriteAllText(GetBackupFilePath(call), JsonSerializer.Serialize(groupMemberMap, JsonOptionsHolder.JsonOptions));
        }
        catch (Exception ex)
        {
            loggerService.ReportError(ex, "Unexpected error backing up local group members");
        }

        // Logged even when the backup above failed and only an error was reported.
        loggerService.ReportInfo("Backup All Local Group Members has completed");
    }

    public void WriteRecordBatch(Runbook call, MigrationMode phase, ILoggingContext loggerService)
    {
        // DoNotUpdate skips the restore entirely, AddAndRemove also removes each old member before
        // adding its replacement, and any other mode only adds.
        if (phase == MigrationMode.DoNotUpdate) return;
        loggerService.ReportInfo("Starting Restore All Local Group Members.");
        try
        {
            string? foundSid = null;
            using (var searcher = new ManagementObjectSearcher("root\\CIMV2",
                       $"SELECT * FROM Win32_UserAccount WHERE Domain = '{Environment.MachineName}' and Sid LIKE '%500'"))
            {
                // Restore runs only when the machine has a local account whose SID ends in 500;
                // otherwise the method ends without logging anything further.
                if (searcher.Get().Count > 0)
                {
                    if (_diskManager.DoesFileExist(GetBackupFilePath(call)))
                    {
                        var users = searcher.Get().Cast<ManagementObject>().Select(c => c);
                        var user = users.FirstOrDefault();
                        foundSid = Convert.ToString(user?["sid"])!;
                        // Drops the last three characters of that SID and appends "*", so
                        // "S-1-5-21-10-20-30-500" gives "S-1-5-21-10-20-30-*".
                        var userPrefix = $"{foundSid.ToString().Substring(0, foundSid.ToString().Length - 3)}*";
                        loggerService.ReportInfo("Getting migrated group members from backup file");
                        var backupSidMap = JsonSerializer.Deserialize<Dictionary<string, List<string>>>(
                            _diskManager
                                .ReadAllText(GetBackupFilePath(call))!, JsonOptionsHolder.JsonOptions)!;
                        // A set sends each SID to the translator once, even if it belongs to
                        // several groups.
                        var allMembers = backupSidMap.SelectMany(pair => pair.Value).ToHashSet();
                        loggerService.ReportInfo("Translating backup sid list");
                        var convertedSidMap =
                            _remoteExecutor.GetPackageMetadata(call,
                                allMembers.ToList(), false, loggerService);
                        // Current membership is read after translation so that ProcessLocalGroup
                        // can skip members already present under their new SID.
                        var localGroupMemberMap = GetAllLocalGroupMembers(loggerService);
                        foreach (var pair in backupSidMap)
                            ProcessLocalGroup(pair, localGroupMemberMap, userPrefix, convertedSidMap, phase,
                                loggerService);
                    }
                    else
                    {
                        loggerService.ReportError("No exported local group members found");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            loggerService.ReportError(ex, "Error restoring local group members");
        }
    }

    /// <summary>
    /// Returns group name to member SID strings for each group in this machine's WMI domain. Groups
    /// with no resolvable member are left out, and a group that throws is logged and skipped
    /// without stopping the rest.
    /// </summary>
    private static Dictionary<string, List<string>> GetAllLocalGroupMembers(ILoggingContext loggerService)
    {
        loggerService.ReportInfo("Getting all local group members");
        var groupMemberMap = new Dictionary<string, List<string>>();
        using (var coreSearcher = new ManagementObjectSearcher("root\\CIMV2",
                   $"SELECT * FROM Win32_Group WHERE Domain = '{Environment.MachineName}'"))
        {
            foreach (var item in coreSearcher.Get())
            {
                string? groupName = null;
                try
                {
                    groupName = Convert.ToString(item["Name"])!;
                    using (var group = new DirectoryEntry($"WinNT://{Environment.MachineName}/{groupName}"))
                    {
                        var adConvertedMembers = new List<string>();
                        // Each ADSI member object is wrapped in a DirectoryEntry so that its WinNT
                        // path can be parsed into a SID.
                        foreach (var member in (IEnumerable)group.Invoke("Members")!)
                        {
                            using (var directoryMemberEntry = new DirectoryEntry(member))
                            {
                                var memberSid = ConvertMemberSID(directoryMemberEntry, loggerService);
                                if (memberSid != null)
                                    adConvertedMembers.Add(memberSid.ToString());
                            }
                        }

                        if (adConvertedMembers.Count > 0)
                            groupMemberMap.Add(groupName, adConvertedMembers);
                    }
                }
                catch (Exception ex)
                {
                    loggerService.ReportError(ex, $"Error processing local group {groupName}, it is not backed up");
                }
            }

            loggerService.ReportInfo("Get All Local Group Members has completed");
            return groupMemberMap;
        }
    }

    /// <summary>
    /// Splitting a WinNT path on '/' yields "WinNT:", an empty part from the double slash, and then
    /// the path segments. Three parts mean a bare SID, four mean domain and account, and five mean
    /// domain, machine and account, of which only the last two are used. The method returns null
    /// for any other shape or when translation fails.
    /// </summary>
    private static SecurityIdentifier? ConvertMemberSID(DirectoryEntry memberEntry, ILoggingContext loggerService)
    {
        SecurityIdentifier? memberSID = null;
        var memberParts = memberEntry.Path.Split('/');
        if (memberParts[0].Equals("WinNT:"))
        {
            try
            {
                // This pattern is effectively a prefix check for "S-1", since "-*" also allows
                // zero dashes.
                const string pattern = @"^S-1-*";
                if (memberParts.Length is 3 && Regex.IsMatch(memberParts[2], pattern))
                    memberSID = new SecurityIdentifier(memberParts[2]);
                else if (memberParts.Length is 4)
                    memberSID =
                        new SecurityIdentifier(
                            new NTAccount(memberParts[2], memberParts[3])
                                .Translate(typeof(SecurityIdentifier)).ToString());
                else if (memberParts.Length is 5)
                    memberSID =
                        new SecurityIdentifier(
                            new NTAccount(memberParts[3], memberParts[4])
                                .Translate(typeof(SecurityIdentifier)).ToString());
                else
                    loggerService.ReportError($"Unknown member parts {memberEntry.Path}");
            }
            catch
            {
                // NTAccount.Translate throws for names that cannot be mapped to a SID; the member
                // is then skipped, because null is returned.
                loggerService.ReportError($"Unable to translate {memberEntry.Path}");
            }
        }
        else
        {
            loggerService.ReportError($"Unknown member type {memberEntry.Path}");
        }

        return memberSID;
    }

    /// <summary>
    /// Builds the relative path "&lt;runbook id&gt;\LocalGroupMembers.json", which both backup and
    /// restore use so that they address the same file.
    /// </summary>
    private static string GetBackupFilePath(Runbook call)
    {
        return
            $"{call.Id}\\LocalGroupMembers.json";
    }

    private void ProcessLocalGroup(KeyValuePair<string, List<string>> pair,
        Dictionary<string, List<string>> localGroupMemberMap, string userPrefix,
        Dictionary<string, string> convertedSidMap, MigrationMode phase,
        ILoggingContext loggerService)
    {
        var groupName = pair.Key;
        var groupMembers = pair.Value;
        var groupMemberList = new List<string>();
        // A group missing on this machine gives an empty list, so no member counts as already
        // present; binding the group below then decides whether it exists.
        if (localGroupMemberMap.ContainsKey(groupName)) groupMemberList = localGroupMemberMap[groupName];
        try
        {
            loggerService.ReportInfo($"Processing group {groupName}");
            using (var groupEntry = new DirectoryEntry($"WinNT://{Environment.MachineName}/{groupName},group"))
            {
                foreach (var oldMemberSid in groupMembers)
                {
                    string? validNewMemberSid = null;
                    // A member without a translation is kept under its own SID only when its
                    // string equals userPrefix exactly; every other untranslated member is
                    // skipped.
                    if (convertedSidMap.ContainsKey(oldMemberSid))
                        validNewMemberSid = convertedSidMap[oldMemberSid];
                    else if (oldMemberSid.Equals(userPrefix)) validNewMemberSid = oldMemberSid;

                    if (validNewMemberSid == null) continue;
                    // Skipping members the group already holds under their new SID avoids adding
                    // them a second time.
                    if (groupMemberList.Contains(validNewMemberSid)) continue;

                    try
                    {
                        loggerService.ReportInfo(
                            $"Processing member {oldMemberSid} who became {validNewMemberSid}");
                        // A failed removal is only logged and the Add below still runs, so the new
                        // member is added even if the old one stays.
                        if (phase == MigrationMode.AddAndRemove)
                            try
                            {
                                groupEntry.Invoke("Remove", new object[]
                                {
                                    $"WinNT://{oldMemberSid},user"
                                });
                            }
                            catch (Exception e)
                            {
                                loggerService.ReportError(e,
                                    $"Cannot remove member {oldMemberSid} from group {groupEntry.Properties["name"]}");
                            }

                        groupEntry.Invoke("Add", new object[]
                        {
                            $"WinNT://{validNewMemberSid},user"
                        });
                    }
                    catch (Exception e)
                    {
                        loggerService.ReportError(e, $"Invalid member {validNewMemberSid}");
                    }
                }
            }
        }
        catch
        {
            // Reached when the group cannot be bound or enumerated; the exception itself is not
            // logged, and the caller's loop continues with the next group.
            loggerService.ReportError($"Invalid group {groupName}");
        }
    }
}
