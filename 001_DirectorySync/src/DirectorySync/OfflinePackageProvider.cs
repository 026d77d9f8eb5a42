using System.Threading.Tasks;
namespace DirectorySync
{
    using System.Threading.Tasks;

    public class OfflinePackageProvider : IOfflineJoinProvider, IAsyncDirectoryClient, IDeletedObjectQuery
    {
        private readonly IDirectoryQuery _query;
        private ItemFilter _logger;

        public OfflinePackageProvider(IDirectoryQuery query)
        {
            _query = query;
        }

        public Task<ServerOptions> ExecuteQueryAsync(string serverName,
            string userName, string machineName, string domain, bool allowAccountReuse,
            string orgUnit)
        {
            ItemFilter logger
                = _logger;
            if (logger != null)
            {
                logger.Log("Attempting to generate an Offline Domain Join Package", machineName, StringProxy.Concat("Attempting to generate an Offline Domain Join Package for machine '", machineName, "'"));
            }

            ServerOptions result = _query
                .ExecuteQueryAsync(
                    serverName,
                    userName,
                    machineName,
                    domain,
                    allowAccountReuse,
                    orgUnit);

            if (!ScopeHolder31.Invoke(result))
            {
                _logger?.Log("Failed to create an Offline Domain Join Package", machineName, ScopeHolder16.Invoke(result));
            }

            return Task.FromResult(result);
        }

        public void Accept(ItemFilter logger)
        {
            _logger = logger;
        }
    }
}
