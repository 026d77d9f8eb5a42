/*
 * Gathers schema refresh output in three concurrent queues, for address books, attribute details
 * and directory info, with one Interlocked completion flag. ResetQueues replaces all three queues
 * and clears the flag, at construction and through ClearAllData. A reader holding an old queue
 * keeps that instance rather than seeing the new one.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data;
using Microsoft.Extensions.Options;
using DirectoryInfo = WelbeRia.PowerSyncPro.Driver.Data.DirectoryInfo;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public class RefreshSchemaDataTransport : DataTransport, IRefreshSchemaDataTransport
{
    private long _dataReadComplete;

    public RefreshSchemaDataTransport(IOptions<JobConfig> jobConfig) : base(jobConfig) =>
        ResetQueues();
        
    private void ResetQueues()
    {
        AddressBookData = new ConcurrentQueue<AddressBook>();
        AttributeData = new ConcurrentQueue<DirectoryAttributeDetail>();
        DirectoryInfoData = new ConcurrentQueue<DirectoryInfo>();
        DataWriteComplete = false;
    }

    /// <summary>
    /// The setters are public, so callers can also swap a queue outside ResetQueues.
    /// </summary>
    public ConcurrentQueue<AddressBook> AddressBookData { get; set; }
    public ConcurrentQueue<DirectoryAttributeDetail> AttributeData { get; set; }
    public ConcurrentQueue<DirectoryInfo> DirectoryInfoData { get; set; }

    public bool DataWriteComplete
    {
        get => Interlocked.Read(ref _dataReadComplete) == 1;
        set => Interlocked.Exchange(ref _dataReadComplete, Convert.ToInt64(value));
    }

    public void ClearAllData() => ResetQueues();
}
