/*
 * Supplies directory items from a remote agent taken from a pool. FindBinding acquires the agent
 * by key and must run before ListItems, which reads from that agent. ListItems polls the agent's
 * result queue and collects items until one matches the configured predicate. Dispose releases the
 * pool entry, and SetFilter always throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace DirectorySync
{
    internal class RemoteAgentContainerSource : IDeletedObjectQuery, IBindingSession, IItemQuery, IDisposable
    {
        #region Fields

        private IObjectPool<IAgent> _agentPool;
        private IAgent? _agent;

        #endregion Fields

        #region Constructors

        public RemoteAgentContainerSource(IPoolSource<IAgent> agentPool)
        {
            _agentPool = agentPool;
        }

        #endregion Constructors

        #region Methods

        public ISession FindBinding(string key)
        {
            // The agent is kept for ListItems and Dispose.
            _agent = _agentPool.Acquire(key);
            return _agent;
        }

        public void Dispose()
        {
            // If no agent was acquired, it releases under PathSettings.Path instead.
            _agentPool.Release(_agent == null ? PathSettings.Path : NoteCache.GetPoolKey(_agent));
        }

        public IList<DirectoryItem> ListItems(DirectoryContext directoryContext)
        {
            var result = new List<DirectoryItem>();
            while (true)
            {
                // When the queue is empty, it processes incoming data, waits 10 ms and tries again
                // until an item arrives.
                if (!ScopeHolder37.GetResultQueue(_agent).TryDequeue(out var item))
                {
                    _agent.ProcessIncoming();
                    Thread.Sleep(10);
                    continue;
                }

                // A matching item ends the list and is not added to it.
                if (RecordPredicates.Matches(item, ConfigurationHolder.Configuration))
                {
                    break;
                }

                result.Add(item);
            }

            return result;
        }

        public void SetFilter(ItemFilter filter)
        {
            throw new NotImplementedException("Not required for remote agent");
        }

        #endregion Methods
    }
}
