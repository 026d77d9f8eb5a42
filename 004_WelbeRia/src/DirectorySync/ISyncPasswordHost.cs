/*
 * Defines a host that queues sync password requests concurrently and keeps responses, keyed by
 * string, in a thread-safe dictionary.
 */
using System.Collections.Concurrent;

namespace DirectorySync
{
    public interface ISyncPasswordHost : IRequestBase, IOperationBase
    {
        ConcurrentDictionary<string, SyncPasswordResponse> SyncPasswordReponses { get; }
        ConcurrentQueue<SyncRequestEnvelope> SyncPasswordRequests { get; }
        void ResetPasswordState();
    }
}
