/*
 * Synchronous contract for the component that builds the package; the local driver delegates to it
 * directly.
 */
namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.OfflineDomainJoin
{
    public interface IOfflineDomainJoinPackageGenerator : ITransient
    {
        OfflineDomainJoinPackageResult GeneratePackage(string username, string password,
            string machineName, string domain, bool allowAccountReuse, string orgUnit
            );
    }
}
