/*
 * Holds two concurrent queues for one export exchange: create commands to send and outputs
 * received back. It also keeps two completion flags stored as Interlocked longs. ResetQueues swaps
 * in fresh queues and clears the write flag, both at construction and through ClearAllData.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data.ExportCommand;
using Microsoft.Extensions.Options;

namespace WelbeRia.PowerSyncPro.ProxyAgent;

public class ExportObjectsDataTransport : DataTransport, IExportObjectsDataTransport
{
    private long _dataReadComplete;
    private long _dataSendComplete;

    public ExportObjectsDataTransport(IOptions<JobConfig> jobConfig) : base(jobConfig) =>
        ResetQueues();

    private void ResetQueues()
    {
        ExportObjectCreateSend = new ConcurrentQueue<ExportObjectCommand>();
        ExportObjectCreatedReceived = new ConcurrentQueue<ExportObjectOutput>();
        // DataSendComplete is not touched here, so a cleared transport keeps its previous send
        // state.
        DataWriteComplete = false;
    }

    public ConcurrentQueue<ExportObjectCommand> ExportObjectCreateSend { get; private set; }
    public ConcurrentQueue<ExportObjectOutput> ExportObjectCreatedReceived { get; private set; }

    public bool DataWriteComplete
    {
        // DataWriteComplete is backed by the _dataReadComplete field.
        get => Interlocked.Read(ref _dataReadComplete) == 1;
        set => Interlocked.Exchange(ref _dataReadComplete, Convert.ToInt64(value));
    }

    public bool DataSendComplete
    {
        get => Interlocked.Read(ref _dataSendComplete) == 1;
        set => Interlocked.Exchange(ref _dataSendComplete, Convert.ToInt64(value));
    }

    public void ClearAllData() => ResetQueues();
}
