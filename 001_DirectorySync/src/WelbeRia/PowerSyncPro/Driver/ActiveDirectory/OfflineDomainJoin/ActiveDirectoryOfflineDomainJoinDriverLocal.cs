/*
 * Builds an offline domain join package in-process by passing every argument straight to the
 * injected generator and returning its result unchanged. A status log is optional: it is supplied
 * through SetUpStatusLogging and, if that was never called, every log call is skipped rather than
 * failing. Generation runs synchronously, so the returned task is already complete.
 */
using Microsoft.Extensions.Logging;
using System.Net.Sockets;
using System.DirectoryServices.AccountManagement;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.ProxyAgent;
using System.DirectoryServices.Protocols;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.OfflineDomainJoin
{
    public class ActiveDirectoryOfflineDomainJoinDriverLocal : IActiveDirectoryOfflineDomainJoinDriverLocal, ITransient
    {
        private readonly IOfflineDomainJoinPackageGenerator _offlineDomainJoinPackageGenerator;
        /// <summary>
        /// Null until SetUpStatusLogging is called; each use goes through the null-conditional
        /// operator, so logging can be left unset.
        /// </summary>
        private IDriverStatusLog _localStatusLog;

        public ActiveDirectoryOfflineDomainJoinDriverLocal(
            IOfflineDomainJoinPackageGenerator offlineDomainJoinPackageGenerator)
        {
            _offlineDomainJoinPackageGenerator = offlineDomainJoinPackageGenerator;
        }

        public Task<OfflineDomainJoinPackageResult> GeneratePackage(string username, string password, string machineName, string domain, bool allowAccountReuse, string orgUnit)
        {
            _localStatusLog?.LogInfo(
                "Processing offline domain join for machine '{Machine}': starting name resolution and permission configuration.. ",
                machineName, $"{machineName}: Processing offline domain join: starting name resolution and permission configuration..");

            var results = _offlineDomainJoinPackageGenerator.GeneratePackage(username, password, machineName, domain, allowAccountReuse, orgUnit);
            // A failed result is only logged, at info level with its error message, and is still
            // returned to the caller as is.
            if (!results.WasSuccessful)
                _localStatusLog?.LogInfo("Failed to generate provisioning package for machine {Machine}: {ErrorMessage}", machineName, results.ErrorMessage);

            // Task.FromResult wraps the finished synchronous result to satisfy the task-returning
            // interface without starting any extra work.
            return Task.FromResult(results);
        }

        public void SetUpStatusLogging(IDriverStatusLog localStatusLog)
        {
            _localStatusLog = localStatusLog;
        }
    }
}
