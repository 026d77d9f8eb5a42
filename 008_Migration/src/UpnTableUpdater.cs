using System.Text.Json;

namespace Migration;

internal class UpnTableUpdater(ApiClient client, FileStore fileStore, DeviceInfoProvider deviceInfoProvider) : IHeaderProvider
{
    private readonly ApiClient _client = client;
    private readonly FileStore _fileStore = fileStore;
    private readonly DeviceInfoProvider _deviceInfoProvider = deviceInfoProvider;

    /// <summary>
    /// This function is to attempt to translate the missing UPN's that were not attempted before.
    /// </summary>
    /// <param name="runbook">Runbook whose folder holds the UPN table and the attempted UPN's.</param>
    /// <param name="missingUpnSet">UPN's that are missing a translation.</param>
    /// <returns>Dictionary of UPN's mapping the on-prem UPN to the cloud UPN.</returns>
    public Dictionary<string, string> GetHeaders(Runbook runbook, List<string> missingUpnSet)
    {
        var upnTablePath = $@"{runbook.Id}\UpnTable.json";
        var attemptedPath = $@"{runbook.Id}\UpnTableAttempted.json";
        var upnTable = GetUpnTable(upnTablePath);
        var attempted = GetAttemptedUpns(attemptedPath);

        // Only unique UPN's that weren't attempted
        var uniqueUpns = missingUpnSet.Where(p => attempted.Add(p)).ToList();

        if (uniqueUpns.Count == 0) return upnTable;

        var request = new TranslationRequest
        {
            Sids = uniqueUpns,
            RunbookId = runbook.Id
        };
        var response = _client.SendMessage<WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks.ServerUpnTranslationTablePayload, TranslationRequest>("/upnTranslationTable", request);
        var cloudTranslatedUpns = response == null ? new Dictionary<string, string>() : response.SidToUpnDictionary;

        foreach (var translation in cloudTranslatedUpns)
        {
            upnTable[translation.Key] = translation.Value;
            attempted.Add(translation.Value);
        }

        _fileStore.WriteAllText(upnTablePath, JsonSerializer.Serialize(upnTable, JsonOptionsHolder.JsonOptions));
        _fileStore.WriteAllText(attemptedPath, JsonSerializer.Serialize(attempted, JsonOptionsHolder.JsonOptions));

        return upnTable;
    }

    private Dictionary<string, string> GetUpnTable(string path)
    {
        if (_fileStore.DoesFileExist(path))
        {
            var data = _fileStore.ReadAllText(path);
            return JsonSerializer.Deserialize<Dictionary<string, string>>(data, JsonOptionsHolder.JsonOptions);
        }

        return new Dictionary<string, string>();
    }

    private HashSet<string> GetAttemptedUpns(string path)
    {
        if (_fileStore.DoesFileExist(path))
        {
            var data = _fileStore.ReadAllText(path);
            return JsonSerializer.Deserialize<HashSet<string>>(data, JsonOptionsHolder.JsonOptions);
        }

        return new HashSet<string>();
    }
}
