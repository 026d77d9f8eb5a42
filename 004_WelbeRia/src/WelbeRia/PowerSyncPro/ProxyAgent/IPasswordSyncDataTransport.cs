/*
 * Password sync transport that holds sync data requests and sync results in two concurrent queues.
 */
using System.Collections.Concurrent;
using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;
using WelbeRia.PowerSyncPro.Driver;

namespace WelbeRia.PowerSyncPro.ProxyAgent {
    public interface IPasswordSyncDataTransport : IDataTransport, ITransient
    {
        ConcurrentQueue<PasswordSyncResult> PasswordSyncResults { get; }
        ConcurrentQueue<PasswordSyncData> PasswordSyncRequests { get; }
    }
}
