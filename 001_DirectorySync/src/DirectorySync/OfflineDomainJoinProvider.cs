/*
 * Builds an offline domain join package: the supplied account is logged on with network-cleartext
 * logon, NetCreateProvisioningPackage runs under that impersonated identity, and the outcome comes
 * back as an OfflinePackageResult holding either the package bytes or an error message. Exceptions
 * from logon or impersonation are caught and reported through the same result object, so callers
 * inspect the result rather than catching exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using SimpleImpersonation;

namespace DirectorySync
{
    internal class OfflineDomainJoinProvider : IDirectoryQuery, IDeletedObjectQuery
    {
        public OfflinePackageResult ExecuteQueryAsync(
            string userName,
            string password,
            string organizationalUnit,
            string domainName,
            bool reuseAccount,
            string joinPassword
        )
        {
            // Created up front so the catch block always has an object to write into; when the
            // impersonated lambda finishes, this is replaced by its return value.
            var output = new OfflinePackageResult();
            try
            {
                //Do as the domain joiner
                var credentials = new UserCredentials(
                    userName,
                    password
                );
                // The logon handle is disposed after impersonation ends, whether the provisioning
                // call returned or threw.
                using (
                    var userHandle = credentials.LogonUser(
                        LogonType.NetworkCleartext,
                        LogonProvider.Default
                    )
                )
                {
                    output = WindowsIdentity.RunImpersonated(
                        userHandle,
                        () =>
                        {
                            NetProvisioningApi.ProvisioningRequest flags = new();
                            flags.DJProvision = 1;
                            flags.Domain = domainName;
                            flags.MachineAccountOU = organizationalUnit;
                            // Only the reuseAccount choice changes JoinFlags: true sends 2, false
                            // sends 0.
                            flags.JoinFlags = reuseAccount
                                ? 2u
                                : 0u;
                            flags.Password = joinPassword;

                            //Execute
                            var result = NetProvisioningApi.NetCreateProvisioningPackage(
                                ref flags,
                                out var lpProvisionBinData,
                                out var dwProvisionBinDataSize,
                                0
                            );

                            //Process result
                            if (result == 0)
                            {
                                // The native buffer is copied into a managed array before it is
                                // freed, since the pointer must not be read after
                                // NetApiBufferFree.
                                var bytes = new byte[dwProvisionBinDataSize];
                                Marshal.Copy(
                                    lpProvisionBinData,
                                    bytes,
                                    0,
                                    (int)dwProvisionBinDataSize
                                );
                                NetProvisioningApi.NetApiBufferFree(lpProvisionBinData);
                                return new OfflinePackageResult()
                                {
                                    Success = true,
                                    BlobData = bytes,
                                };
                            }
                            else
                            {
                                // Win32Exception turns the numeric code into the system's text for
                                // it, so a result of 5 would read "0x5" followed by that text.
                                var errorMessage = new System.ComponentModel.Win32Exception(
                                    (int)result
                                ).Message;

                                // HasInsufficientPermissions is true only for error code 2224;
                                // every other failure code leaves it false.
                                return new OfflinePackageResult()
                                {
                                    ErrorMessage =
                                        $"NetCreateProvisioningPackage failed with error code: 0x{result:X}  ({errorMessage})",
                                    HasInsufficientPermissions =
                                        result == 2224
                                };
                            }
                        }
                    );
                }
            }
            catch (Exception ex)
            {
                // Reached when logon or impersonation throws; Success is not set here, and only
                // the message carries the exception text.
                output.ErrorMessage =
                    $"Could not run impersonated to get the offline domain join package. Error {ex.Message}";
            }

            return output;
        }
    }
}
