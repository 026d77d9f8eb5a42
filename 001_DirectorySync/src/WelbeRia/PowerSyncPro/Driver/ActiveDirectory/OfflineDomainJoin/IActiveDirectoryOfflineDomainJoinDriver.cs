/*
 * Common contract for generating offline domain join packages, implemented both locally and
 * through a remote agent.
 */
namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.OfflineDomainJoin
{
    public interface IActiveDirectoryOfflineDomainJoinDriver
    {
        Task<OfflineDomainJoinPackageResult> GeneratePackage(string username, string password,
            string machineName, string domain, bool allowAccountReuse, string orgUnit);

        void SetUpStatusLogging(IDriverStatusLog localStatusLog);
    }
}
