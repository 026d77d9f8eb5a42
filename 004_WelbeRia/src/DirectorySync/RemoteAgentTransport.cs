/*
 * Agent classes hold the per-connection state for each kind of remote agent exchange.
 * RemoteAgentBase keeps a process-wide id, a correlation id, two flags and a heartbeat timestamp,
 * all read and written through Interlocked so that several threads can use one agent. Subclasses
 * add concurrent queues or dictionaries that one side fills and another side drains. AgentCache<T>
 * hands out one agent per correlation id, creating it through the service provider on first use.
 * Validate records a heartbeat, and Reset throws unless the agent is marked completed and its last
 * heartbeat is still within the timeout.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace DirectorySync
{
    public abstract class RemoteAgentBase : IRequestBase, IOperationBase
    {
        /// <summary>
        /// A single static counter serves every subclass, so ids are unique across all agent types
        /// in the process, and the first agent created gets 1.
        /// </summary>
        private static ulong _id = 0;
        private readonly long _heartBeatTimeout;
        private string _correlationId;
        private readonly ulong _id1;
        /// <summary>
        /// Flags are stored as long 0 or 1 because Interlocked.Read and Exchange work on long, not
        /// bool.
        /// </summary>
        private long _isConnected = 0;
        private long _isPing = 0;
        private long _lastHeartBeat;

        protected RemoteAgentBase(IOptions<RemoteImportOptions> options)
        {
            // The timeout is held in milliseconds so it can be compared directly with
            // Environment.TickCount64.
            _heartBeatTimeout = (long)options.Value.HeartBeatTimeout.TotalMilliseconds;
            // Starting the clock at construction gives a new agent one full timeout period before
            // IsRetryable turns false.
            _lastHeartBeat = Environment.TickCount64;

            Id = Interlocked.Increment(ref _id);
        }
        public string CorrelationId { get => _correlationId; set => _correlationId = value; }
        public ulong Id { get => _id1; init => _id1 = value; }
        /// <summary>
        /// Setting true also sets the flag behind IsSuccessful, but setting false clears only the
        /// IsCompleted flag, so IsSuccessful stays true once it has been set.
        /// </summary>
        public bool IsCompleted { get => Interlocked.Read(ref _isConnected) == 1; set { var x = Interlocked.Exchange(ref _isConnected, Convert.ToInt64(value)); if (value) Interlocked.Exchange(ref _isPing, Convert.ToInt64(value)); } }
        public bool IsSuccessful { get => Interlocked.Read(ref _isPing) == 1; }
        /// <summary>
        /// True while the last heartbeat plus the timeout is still ahead of now. For example, a
        /// heartbeat at 10,000 ms with a 30,000 ms timeout stays true until the tick count reaches
        /// 40,000.
        /// </summary>
        public bool IsRetryable
        {
            get
            {
                var heartBeat = Interlocked.Read(ref _lastHeartBeat);
                var t = Environment.TickCount64;
                var d = heartBeat + _heartBeatTimeout;
                var isAlive = d > t;
                return isAlive;
            }
        }

        /// <summary>
        /// Checks the IsCompleted flag before the heartbeat, so an agent that is both not completed
        /// and timed out reports the disconnect message. It returns normally only when both checks
        /// pass.
        /// </summary>
        public void Reset()
        {
            if (!IsCompleted)
            {
                throw new ConfigurationException("Remote Agent has disconnected unexpectedly");
            }

            if (!IsRetryable)
            {
                throw new ConfigurationException($"Have not heard from the Remote Agent within the timeout period. Correlation Id: {CorrelationId}.");
            }
        }

        public void Validate()
        {
            // Stamping the current tick here pushes the IsRetryable deadline one timeout further
            // out.
            _ = Interlocked.Exchange(ref _lastHeartBeat, Environment.TickCount64);
        }
    }

    public class ExportAgent : RemoteAgentBase, IExportQueueHost
    {
        private long _isEnabled;
        private long _isRunning;
        private ConcurrentQueue<ExportObjectCommand> _exportObjectCreateSend;
        private ConcurrentQueue<ObjectFailureReport> _exportObjectCreatedReceived;

        public ExportAgent(IOptions<RemoteImportOptions> options) : base(options)
        {
            ResetData();
        }

        /// <summary>
        /// New queue instances replace the old ones rather than clearing them, so code still
        /// holding an earlier queue reference keeps its contents, while later reads of the
        /// properties get the empty queues.
        /// </summary>
        private void ResetData()
        {
            ExportObjectCreateSend = new ConcurrentQueue<ExportObjectCommand>();
            ExportObjectCreatedReceived = new ConcurrentQueue<ObjectFailureReport>();
            IsEnabled = false;
        }

        public ConcurrentQueue<ExportObjectCommand> ExportObjectCreateSend { get => _exportObjectCreateSend; private set => _exportObjectCreateSend = value; }
        public ConcurrentQueue<ObjectFailureReport> ExportObjectCreatedReceived { get => _exportObjectCreatedReceived; private set => _exportObjectCreatedReceived = value; }

        public bool IsEnabled { get => Interlocked.Read(ref _isEnabled) == 1; set { long p = Interlocked.Exchange(ref _isEnabled, Convert.ToInt64(value)); } }
        public bool IsRunning { get => Interlocked.Read(ref _isRunning) == 1; set { long p = Interlocked.Exchange(ref _isRunning, Convert.ToInt64(value)); } }

        public void ProcessExports()
        {
            ResetData();
        }
    }

    public class DirectoryDataAgent : RemoteAgentBase, IDirectoryDataProvider
    {
        private long _exportAttributeData;
        private ConcurrentQueue<DirectoryContainer> _addressBookData;
        private ConcurrentQueue<AttributeDefinition> _attributeData;
        private ConcurrentQueue<DirectoryServerInfo> _directoryInfoData;

        public DirectoryDataAgent(IOptions<RemoteImportOptions> options) : base(options)
        {
            ResetData();
        }

        private void ResetData()
        {
            AddressBookData = new ConcurrentQueue<DirectoryContainer>();
            AttributeData = new ConcurrentQueue<AttributeDefinition>();
            DirectoryInfoData = new ConcurrentQueue<DirectoryServerInfo>();
            // This plain write resets the flag behind IsRunning outside Interlocked.
            _exportAttributeData = 0;
        }
        public ConcurrentQueue<DirectoryContainer> AddressBookData { get => _addressBookData; set => _addressBookData = value; }
        public ConcurrentQueue<AttributeDefinition> AttributeData { get => _attributeData; set => _attributeData = value; }
        public ConcurrentQueue<DirectoryServerInfo> DirectoryInfoData { get => _directoryInfoData; set => _directoryInfoData = value; }

        public bool IsRunning { get => Interlocked.Read(ref _exportAttributeData) == 1; set { long p = Interlocked.Exchange(ref _exportAttributeData, Convert.ToInt64(value)); } }
        public void Refresh()
        {
            ResetData();
        }
    }

    internal class ContainerAgent : RemoteAgentBase, IContainerSource
    {
        /// <summary>
        /// This queue is created once per agent and never replaced.
        /// </summary>
        private ConcurrentQueue<ContainerDetails> _containersQueue = new ConcurrentQueue<ContainerDetails>();
        public ContainerAgent(IOptions<RemoteImportOptions> options) : base(options)
        { }

        public ConcurrentQueue<ContainerDetails> ContainersQueue => _containersQueue;
    }



    internal class ObjectChangeAgent : RemoteAgentBase, IChangeTracker
    {
        private readonly ConcurrentQueue<SyncObject> _deletedObjectsQueue = new ConcurrentQueue<SyncObject>();
        private readonly ConcurrentQueue<SyncObject> _newObjectsQueue = new ConcurrentQueue<SyncObject>();
        private readonly ConcurrentQueue<SyncObject> _updatedObjectsQueue = new ConcurrentQueue<SyncObject>();
        /// <summary>
        /// Only key 0 is ever used, so this dictionary holds at most one RootDseInfo.
        /// </summary>
        private readonly ConcurrentDictionary<byte, RootDseInfo> _folders = new ConcurrentDictionary<byte, RootDseInfo>();

        public ObjectChangeAgent(IOptions<RemoteImportOptions> options) : base(options)
        { }

        public ConcurrentQueue<SyncObject> DeletedObjectsQueue => _deletedObjectsQueue;

        public ConcurrentQueue<SyncObject> NewObjectsQueue => _newObjectsQueue;
        public ConcurrentQueue<SyncObject> UpdatedObjectsQueue => _updatedObjectsQueue;

        public void ApplyChange(RootDseInfo feFolder)
        {
            // TryAdd succeeds only while key 0 is absent, and this loop sleeps in 10 ms steps
            // until it does. No code in this class removes key 0, so after one successful call any
            // later call keeps waiting.
            while (!_folders.TryAdd(0, feFolder))
            {
                System.Threading.Thread.Sleep(10);
            }
        }

        public RootDseInfo CreateChangeRequest()
        {
            // The stored folder is returned without being removed, or null if ApplyChange has not
            // yet added one.
            if (_folders.TryGetValue(0, out RootDseInfo dir)) return dir;
            return null;
        }
    }

    internal class LoggingAgent : RemoteAgentBase, ILogSink
    {
        public LoggingAgent(IOptions<RemoteImportOptions> options) : base(options)
        {
        }

        public ConcurrentQueue<ActivityLogEntry> LoggingQueue { get; } = new ConcurrentQueue<ActivityLogEntry>();
    }
    public class OfflineDomainJoinAgent : RemoteAgentBase, IOfflineDomainJoinSource
    {
        public OfflineDomainJoinAgent(IOptions<RemoteImportOptions> options) : base(options)
        {
        }

        public ConcurrentQueue<OfflineJoinResult> OfflineDomainJoinResults { get; } = new ConcurrentQueue<OfflineJoinResult>();
        public ConcurrentQueue<DomainJoinOptions> OfflineDomainJoinRequests { get; } = new ConcurrentQueue<DomainJoinOptions>();

        public void ProcessOfflineJoins()
        {
            // Both queues are cleared in place, so existing references to them see the emptied
            // queues.
            OfflineDomainJoinResults.Clear();
            OfflineDomainJoinRequests.Clear();
        }
    }

    public class PasswordSyncAgent : RemoteAgentBase, IPasswordSyncSource
    {
        public PasswordSyncAgent(IOptions<RemoteImportOptions> options) : base(options)
        {
        }

        public ConcurrentQueue<StateResult> PasswordSyncResults { get; } = new ConcurrentQueue<StateResult>();
        public ConcurrentQueue<ObjectMappingEntry> PasswordSyncRequests { get; } = new ConcurrentQueue<ObjectMappingEntry>();
    }

    public class SyncPasswordAgent : RemoteAgentBase, ISyncPasswordHost
    {
        private ConcurrentQueue<SyncRequestEnvelope> _setSyncPasswordRequests = new ConcurrentQueue<SyncRequestEnvelope>();
        private ConcurrentDictionary<string, SyncPasswordResponse> _syncPasswordReponses = new ConcurrentDictionary<string, SyncPasswordResponse>();

        public SyncPasswordAgent(IOptions<RemoteImportOptions> options) : base(options)
        {
            // With IsCompleted false, Reset throws until something marks this agent completed.
            IsCompleted = false;
        }

        public ConcurrentQueue<SyncRequestEnvelope> SyncPasswordRequests => _setSyncPasswordRequests;
        public ConcurrentDictionary<string, SyncPasswordResponse> SyncPasswordReponses => _syncPasswordReponses;

        public void ResetPasswordState()
        {
            SyncPasswordRequests.Clear();
            SyncPasswordReponses.Clear();
        }
    }

    /// <summary>
    /// Keeps one agent instance per correlation id for the lifetime of this cache.
    /// </summary>
    public class AgentCache<T> : IRepository<T>, IAgentCache where T : IRequestBase
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ConcurrentDictionary<string, T> _transports;

        public AgentCache(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _transports = new ConcurrentDictionary<string, T>();
        }

        public T Get(string correlationId)
        {
            // Null and empty ids are both rejected.
            if (string.IsNullOrEmpty(correlationId))
            {
                throw new ArgumentNullException("Null correlation id used to access. Transport. ");
            }

            if (_transports.TryGetValue(correlationId, out var transport)) return transport;

            // The resolved instance is tagged with this id and stored for reuse. The
            // null-forgiving operator assumes T is registered with the service provider.
            var t = _serviceProvider.GetService<T>()!;
            t.CorrelationId = correlationId;
            if (_transports.TryAdd(correlationId, t))
            {
                return t;
            }
            // If another thread stored an agent for this id first, TryAdd fails, the instance
            // resolved here is dropped, and the retry returns the stored one through TryGetValue.
            return Get(correlationId);
        }

        public void Remove(string correlationId)
        {
            // A null id is ignored, and an unknown id leaves the dictionary unchanged because the
            // TryRemove result is not used.
            if (correlationId == null) return;
            var success = _transports.TryRemove(correlationId, out var _);
        }
    }
}
