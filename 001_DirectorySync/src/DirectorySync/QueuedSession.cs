using System;
using System.Runtime.CompilerServices;
namespace DirectorySync
{
    using DirectorySync;

    public class QueuedSession : IScopedSession2, ISearchSession, IDisposable, IDeletedObjectQuery
    {
        private readonly IObjectPool<ProcessingQueue> _pool;
        private ProcessingQueue _queue;

        public QueuedSession(IObjectPool<ProcessingQueue> pool)
        {
            _pool = pool;
        }

        public void Dispose()
        {
            string releaseKey;

            IObjectPool<ProcessingQueue> pool
                = _pool;
            ProcessingQueue queue = _queue;
            if (queue == null)
            {
                releaseKey
                    = PathSettings.Path;
            }
            else
            {
                releaseKey
                    = NoteCache.Invoke(queue);
            }

            pool.Release(releaseKey);
        }

        public ISession OpenSession(
            string key)
        {
            _queue
                = _pool.Acquire(key);
            return _queue;
        }

        public DomainInfo OpenEntry(
            DirectoryContext context)
        {
            EnsureComplete();

            DomainInfo domainInfo;
            if (ScopeHolder71.Invoke(_queue)
                .TryDequeue(out domainInfo))
            {
                return domainInfo;
            }
            else
            {
                throw new System.NullReferenceException("Dictionary Information object expected in queue. ");
            }
        }

        public System.Collections.Generic.IEnumerable<AddressListEntry>
            ReadAttributes(DirectoryContext context,
                DomainInfo domainInfo)
        {
            EnsureComplete();

            return ConcurrentQueueExtensions.ToEnumerable<AddressListEntry
            >(ScopeHolder15.Invoke(_queue));
        }

        public System.Collections.Generic.IEnumerable<AttributeValue>
            ReadValues(DirectoryContext context,
                DomainInfo domainInfo)
        {
            EnsureComplete();

            return ConcurrentQueueExtensions.ToEnumerable<AttributeValue
            >(ScopeHolder59.Invoke(_queue));
        }

        public void Accept(ItemFilter logger)
        {
        }

        private void EnsureComplete()
        {
            if (!_queue.IsComplete)
            {
                throw new InvalidOperationException("Processing incomplete message queue is not permitted. ");
            }
        }
    }
}
