/*
 * Import transport: deleted, new and updated entries travel in separate concurrent queues, while
 * directory import state is saved through StoreDirectoryInformation and read back through
 * GetDirectoryInformation.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Driver.Data.SearchResults;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public interface IImportObjectsDataTransport: IDataTransport, ITransient
{
    public DirectoryImportState GetDirectoryInformation();

    public void StoreDirectoryInformation(DirectoryImportState state);

    public ConcurrentQueue<EntryObjectResult> DeletedObjectsQueue { get; }
    public ConcurrentQueue<EntryObjectResult> NewObjectsQueue { get; }
    public ConcurrentQueue<EntryObjectResult> UpdatedObjectsQueue { get; }
}
