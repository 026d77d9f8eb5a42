/*
 * Export transport: commands go out through ExportObjectCreateSend and outputs return through
 * ExportObjectCreatedReceived; two flags mark when writing and sending are complete, and
 * ClearAllData empties it.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data.ExportCommand;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public interface IExportObjectsDataTransport: IDataTransport, ITransient
{
    public void ClearAllData();

    public ConcurrentQueue<ExportObjectCommand> ExportObjectCreateSend { get; }

    public ConcurrentQueue<ExportObjectOutput> ExportObjectCreatedReceived { get; }

    public bool DataWriteComplete { get; set; }
    public bool DataSendComplete { get; set; }
}
