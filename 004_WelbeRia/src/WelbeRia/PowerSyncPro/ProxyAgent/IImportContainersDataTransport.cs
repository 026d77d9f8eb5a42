/*
 * Transport that passes container details through a single concurrent queue.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.ProxyAgent
{
    public interface IImportContainersDataTransport: IDataTransport, ITransient
    {
        public ConcurrentQueue<ContainerDetails> ContainersQueue { get; }
    }

}
