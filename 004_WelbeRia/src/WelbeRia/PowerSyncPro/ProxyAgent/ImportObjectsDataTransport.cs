/*
 * Carries three concurrent queues of entry results: deleted, new and updated. It also keeps a
 * single slot for directory import state, stored in a dictionary under key 0.
 */
using System.Collections.Concurrent;
using System.Security;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Driver.Data.SearchResults;
using Microsoft.Extensions.Options;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

internal class ImportObjectsDataTransport : DataTransport, IImportObjectsDataTransport
{
    private readonly ConcurrentDictionary<byte, DirectoryImportState> _directoryInformation = new();
    public ConcurrentQueue<EntryObjectResult> DeletedObjectsQueue { get; } = new();
    public ConcurrentQueue<EntryObjectResult> NewObjectsQueue { get; } = new();
    public ConcurrentQueue<EntryObjectResult> UpdatedObjectsQueue { get; } = new();

    public ImportObjectsDataTransport(IOptions<JobConfig> jobConfig) : base(jobConfig)
    {
    }

    public void StoreDirectoryInformation(DirectoryImportState directoryInformation)
    {
        // TryAdd fails while key 0 holds a value, so this blocks the calling thread, retrying
        // every 10 ms until the slot is empty.
        while (!_directoryInformation.TryAdd(0, directoryInformation))
            Thread.Sleep(10);
    }
        
    /// <summary>
    /// Returns null when no state has been stored yet.
    /// </summary>
    public DirectoryImportState GetDirectoryInformation() =>
        _directoryInformation.TryGetValue(0, out var data) ? data : null;
}
