/*
 * Joins the machine to a target domain in two ways and protects cached logon credentials around
 * the join. CanApprove fetches an offline domain join package from the API for the runbook and
 * installs it, while VerifySignature performs an online join with an account whose password
 * arrives encrypted. Initialize copies the values of HKLM\SECURITY\Cache into
 * SECURITY\CacheBackup, and Reset copies them back and removes the backup, so Initialize must run
 * before Reset for anything to be restored. Initialize, Reset and VerifySignature catch every
 * exception and log it instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Security.AccessControl;
using System.Threading;
using Microsoft.Win32;

namespace Migration
{
    internal class DomainJoiner : IDeployGate
    {
        private readonly ApiClient apiClient;

        private readonly IBulkTokenDecryptor decryptor;

        public DomainJoiner(ApiClient apiClient, IBulkTokenDecryptor decryptor)
        {
            this.apiClient = apiClient;
            this.decryptor = decryptor;
        }

        /// <summary>
        /// Returns true only when the API supplies a package and the native install call reports 0;
        /// a null response, a null package or any nonzero code gives false.
        /// </summary>
        public bool CanApprove(Runbook runbook, ILoggingContext logger)
        {
            logger.ReportInfo("Asking for Offline Domain Join package", Array.Empty<object>());
            ApiClient client = apiClient;
            string path = "/OfflineDomainJoin";
            OfflineJoinRequest request = new OfflineJoinRequest();
            request.RunbookId = runbook.Id;
            request.PackageDeviceName = RegistryAclHelper.GetValue();
            byte[] package;
            uint result;
            CancellationToken cancellationToken = default;
            cancellationToken = default;
            // With a default token the request cannot be cancelled from here, and exceptions from
            // SendMessage are not caught, so they reach the caller.
            OfflineJoinResponse response = client.SendMessage<OfflineJoinResponse, OfflineJoinRequest>(path, request, cancellationToken);
            package = response == null ? null : response.OfflineDomainJoinPackage;
            if (package == null)
            {
                logger.ReportError("No Offline Domain Join package returned", Array.Empty<object>());
                return false;
            }
            // Installs the package against the running Windows directory with the OnlineCaller
            // flag; the result is treated as a Win32 error code where 0 means success.
            result = NativeDevice.RequestOfflineDomainJoin(package, (uint)package.Length, NativeDevice.ProvisionFlags.OnlineCaller, Environment.GetFolderPath(Environment.SpecialFolder.Windows), 0);
            if (result == 0)
            {
                logger.ReportInfo("Installed Offline Domain Join package");
                return true;
            }
            // E.g. code 1332 is logged as 0x534 followed by the system message for that code.
            logger.ReportError("Installed Offline Domain Join package failed with code 0x{0} - {1}", new object[2]
            {
                result.ToString("X"),
                new Win32Exception((int)result).Message
            });
            return false;
        }

        public void Initialize(ILoggingContext logger)
        {
            try
            {
                logger.ReportInfo("Backing up cached credentials");
                using (RegistryKey cacheKey = Registry.LocalMachine.OpenSubKey("SECURITY\\Cache"))
                {
                    // No cache key means nothing to back up, so no backup key is created.
                    if (cacheKey == null)
                    {
                        logger.ReportWarning("No credentials cache");
                        return;
                    }
                    using RegistryKey backupKey = Registry.LocalMachine.CreateSubKey("SECURITY\\CacheBackup", writable: true);
                    if (backupKey == null)
                    {
                        logger.ReportWarning("Could not create backup key");
                    }
                    else
                    {
                        string[] valueNames = cacheKey.GetValueNames();
                        for (int index = 0; index < valueNames.Length; index++)
                        {
                            string valueName = valueNames[index];
                            backupKey.SetValue(valueName, cacheKey.GetValue(valueName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ReportWarning(ex, "Could not backup cached credentials");
            }
        }

        public void Reset(ILoggingContext logger)
        {
            try
            {
                logger.ReportInfo("Restoring cached credentials");
                // CreateSubKey recreates the cache key if it is absent, so the restore still has a
                // target.
                using (RegistryKey cacheKey = Registry.LocalMachine.CreateSubKey("SECURITY\\Cache", writable: true))
                {
                    if (cacheKey == null)
                    {
                        logger.ReportWarning("Could not get credentials cache key");
                        return;
                    }
                    using (RegistryKey backupKey = Registry.LocalMachine.OpenSubKey("SECURITY\\CacheBackup"))
                    {
                        // Without a backup nothing is restored and nothing is deleted.
                        if (backupKey == null)
                        {
                            logger.ReportWarning("Could not get backup credentials");
                            return;
                        }
                        string[] valueNames = backupKey.GetValueNames();
                        for (int index = 0; index < valueNames.Length; index++)
                        {
                            string valueName = valueNames[index];
                            cacheKey.SetValue(valueName, backupKey.GetValue(valueName));
                        }
                    }
                    using RegistryKey securityKey = Registry.LocalMachine.OpenSubKey("SECURITY", writable: true);
                    securityKey?.DeleteSubKeyTree("CacheBackup");
                }
            }
            catch (Exception ex)
            {
                logger.ReportWarning(ex, "Could not backup cached credentials");
            }
        }

        /// <summary>
        /// Joins the domain online with the decrypted password; extraOption adds the ExtraOption
        /// flag to every attempt, and retryWithFallback chooses between one attempt and two.
        /// </summary>
        public bool VerifySignature(bool extraOption, bool retryWithFallback, string domain, string organizationalUnit, string account, byte[] encryptedPassword, ILoggingContext logger)
        {
            try
            {
                logger.ReportInfo("Attempting to join {0}", new object[1] { domain });
                // An OU given as a CN= path is dropped and passed to NetJoinDomain as null.
                if (organizationalUnit != null)
                {
                    if (organizationalUnit.StartsWith("CN="))
                    {
                        organizationalUnit = null;
                    }
                }
                string password = System.Text.Encoding.UTF8.GetString(decryptor.Unprotect(encryptedPassword));
                NativeDevice.JoinOptions firstOptions = NativeDevice.JoinOptions.JoinDomain;
                NativeDevice.JoinOptions fallbackOptions = NativeDevice.JoinOptions.JoinDomain | NativeDevice.JoinOptions.AccountCreate;
                if (extraOption)
                {
                    firstOptions |= NativeDevice.JoinOptions.ExtraOption;
                    fallbackOptions |= NativeDevice.JoinOptions.ExtraOption;
                }
                // Without fallback the single attempt also carries JoinIfJoined and AccountCreate.
                if (!retryWithFallback)
                {
                    firstOptions |= NativeDevice.JoinOptions.JoinIfJoined | NativeDevice.JoinOptions.AccountCreate;
                }
                int result = NativeDevice.NetJoinDomain(null, domain, organizationalUnit, account, password, firstOptions);
                // With fallback the first attempt uses JoinDomain alone and, on any nonzero code,
                // a second adds AccountCreate; e.g. extraOption false, retryWithFallback true:
                // JoinDomain, then JoinDomain|AccountCreate.
                if (result != 0 && retryWithFallback)
                {
                    result = NativeDevice.NetJoinDomain(null, domain, organizationalUnit, account, password, fallbackOptions);
                }
                if (result == 0)
                {
                    logger.ReportInfo("Joined to {0}", new object[1] { domain });
                    return true;
                }
                logger.ReportError("Error joining to target domain, error code is {0}", new object[1] { result });
            }
            catch (Exception ex)
            {
                // Failures while decrypting or decoding the password also end here and give false.
                logger.ReportError(ex, "Error while trying to join to target domain");
            }
            return false;
        }
    }
}
