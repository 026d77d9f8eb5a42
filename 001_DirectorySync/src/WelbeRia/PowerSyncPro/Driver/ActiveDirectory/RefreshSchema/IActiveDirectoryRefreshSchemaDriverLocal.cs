namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.RefreshSchema;

/// <summary>
/// Reads the schema from a directory this machine can reach.
/// </summary>
public interface IActiveDirectoryRefreshSchemaDriverLocal : IActiveDirectoryRefreshSchemaDriver
{
}
