/*
 * Sends package requests to a connected agent through a queue-based transport and waits for the
 * agent's answer. AllocateToCommand must run first, because it stores the transport for a
 * command's correlation id that GeneratePackage then uses. GeneratePackage enqueues the request
 * and polls the result queue every 100 ms until a result arrives or the agent disconnects.
 */
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.ProxyAgent;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.OfflineDomainJoin
{
    public class ActiveDirectoryOfflineDomainJoinDriverRemote : IActiveDirectoryOfflineDomainJoinDriverRemote, ITransient
    {
        private readonly IRemoteDataAccessor<IOfflineDomainJoinDataTransport> _remoteDataAccessor;

        /// <summary>
        /// Set only by AllocateToCommand; GeneratePackage dereferences it without a null check.
        /// </summary>
        private IOfflineDomainJoinDataTransport _remoteTransport;

        public ActiveDirectoryOfflineDomainJoinDriverRemote(
            IRemoteDataAccessor<IOfflineDomainJoinDataTransport> remoteDataAccessor)
        {
            _remoteDataAccessor = remoteDataAccessor;
        }

        public IDataTransport AllocateToCommand(string commandCorrelationId)
        {
            return _remoteTransport = _remoteDataAccessor.GetTransfer(commandCorrelationId);
        }

        public void SetUpStatusLogging(IDriverStatusLog localStatusLog)
        {
            // Calling this always throws, so callers must not set up local status logging on the
            // remote driver.
            throw new NotSupportedException();
        }

        public async Task<OfflineDomainJoinPackageResult> GeneratePackage(string username, string password, string machineName, string domain, bool allowAccountReuse, string orgUnit)
        {
            if (!_remoteTransport.HasReceivedRecentData)
                _remoteTransport.MarkDataSeen();

            _remoteTransport.ThrowIfNotConnected();
            // Only the machine name, domain, reuse flag and organisational unit are sent; username
            // and password are not put into the request.
            _remoteTransport.OfflineDomainJoinRequests.Enqueue(new OfflineDomainJoinData
            {
                MachineName = machineName,
                Domain = domain,
                AllowAccountReuse = allowAccountReuse,
                OrgUnit=orgUnit
            });

            // No timeout applies: the loop ends only on a dequeued result or a disconnect, and it
            // returns whichever result is first in the queue.
            while (_remoteTransport.IsAgentConnected)
            {
                if (_remoteTransport.OfflineDomainJoinResults.TryDequeue(out var result))
                {
                    return result;
                }

                _remoteTransport.ThrowIfNotConnected();
                await Task.Delay(100);
            }

            // Reached after a disconnect; null is returned only if this check does not throw.
            _remoteTransport.ThrowIfNotConnected();

            return null;
        }
    }
}
