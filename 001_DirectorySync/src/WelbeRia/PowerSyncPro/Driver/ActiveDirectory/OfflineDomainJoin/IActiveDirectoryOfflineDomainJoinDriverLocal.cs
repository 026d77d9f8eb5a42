namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.OfflineDomainJoin
{
    /// <summary>
    /// Generates the package on this machine.
    /// </summary>
    public interface IActiveDirectoryOfflineDomainJoinDriverLocal : IActiveDirectoryOfflineDomainJoinDriver
    {
    }
}
