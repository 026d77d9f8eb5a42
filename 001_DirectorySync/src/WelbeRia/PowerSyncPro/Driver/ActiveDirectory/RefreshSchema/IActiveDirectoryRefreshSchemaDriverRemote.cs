using WelbeRia.PowerSyncPro.ProxyAgent;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.RefreshSchema;

/// <summary>
/// Serves the schema a remote agent pushed. AllocateToCommand binds it to one command's transport
/// and must come first.
/// </summary>
public interface IActiveDirectoryRefreshSchemaDriverRemote : IActiveDirectoryRefreshSchemaDriver, ITransient
{
    IDataTransport AllocateToCommand(string commandCorrelationId);
}
