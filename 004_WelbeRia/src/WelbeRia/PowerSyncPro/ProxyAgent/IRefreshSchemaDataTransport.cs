/*
 * Schema refresh transport: attribute details, address books and directory info each have their
 * own concurrent queue; DataWriteComplete flags that writing has finished, and only the directory
 * info queue has a setter.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Driver.Data;
using DirectoryInfo = WelbeRia.PowerSyncPro.Driver.Data.DirectoryInfo;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public interface IRefreshSchemaDataTransport : IDataTransport, ITransient
{
    public void ClearAllData();
    public bool DataWriteComplete { get; set; }

    public ConcurrentQueue<DirectoryAttributeDetail> AttributeData { get; }
    public ConcurrentQueue<AddressBook> AddressBookData { get; }
    public ConcurrentQueue<DirectoryInfo> DirectoryInfoData { get; set; }
}
