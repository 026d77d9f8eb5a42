using System.Threading.Tasks;
using System.Collections.Concurrent;
using System;
using System.Runtime.CompilerServices;
namespace DirectorySync
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading.Tasks;

    public class RemoteOfflineJoinDriver : IScopedSession3, IAsyncDirectoryClient, IDeletedObjectQuery
    {
        private readonly IObjectPool<RemoteJoinQueue> _pool;
        private RemoteJoinQueue _queue;

        public RemoteOfflineJoinDriver(IObjectPool<RemoteJoinQueue> pool)
        {
            _pool = pool;
        }

        public ISession OpenSession(string key)
        {
            _queue = _pool.Acquire(key);
            return _queue;
        }

        public void Accept(ItemFilter logger)
        {
            throw new NotImplementedException("This should not be called on the remote driver");
        }

       
        public async Task<ServerOptions> ExecuteQueryAsync(string serverName,
            string userName, string machineName, string domain, bool allowAccountReuse,
            string orgUnit)
        {
            ISession session = _queue;

            if (!session.IsOpen)
            {
                session.Open();
            }

            session.Flush();

            var request = new JoinRequest();
            ScopeHolder70.Invoke(request, machineName);
            GatewayCache.Invoke(request, domain);
            ScopeHolder43.Invoke(request, allowAccountReuse);
            ScopeHolder19.Invoke(request, orgUnit);

            JoinRequest pendingRequest = request;
            ScopeHolder33.Invoke(_queue)
                .Enqueue(pendingRequest);
            while (session.IsRunning)
            {
                if (ScopeHolder78.Invoke(_queue)
                    .TryDequeue(out var result))
                    return result;
                
                session.Flush();
                await Task.Delay(100);
            }
           
            session.Flush();
            return ProviderHolder.Value;
        }
    }
}
