/*
 * Creates and removes a fallback local user account on this machine through the WinNT directory
 * provider. VerifySignature decrypts the supplied password bytes with the injected decryptor and
 * refuses to touch an existing account of the same name. Otherwise it creates the user with that
 * password and a description, then adds it to the group found by the local Administrators SID.
 * RemoveSignature deletes the account of the given name. Both methods log exceptions and swallow
 * them instead of throwing.
 */
using System;
using System.DirectoryServices;
using System.Text;

namespace Migration;

internal partial class LocalAdminAccountManager : IFileSigner
{
    /// <summary>
    /// Used only to turn the stored password bytes back into plaintext before that text is set on
    /// the new account.
    /// </summary>
    private readonly IBulkTokenDecryptor _dataProtectionService;

    public LocalAdminAccountManager(IBulkTokenDecryptor dataProtectionService)
    {
        _dataProtectionService = dataProtectionService;
    }

    /// <summary>
    /// Returns false only when an account with the requested name already exists; missing input,
    /// success and any caught exception all return true, so the result reports just the name clash.
    /// </summary>
    public bool VerifySignature(string fallbackUsername, byte[] fallbackPassword, ILoggingContext loggerService)
    {
        if (string.IsNullOrEmpty(fallbackUsername) || fallbackPassword == null)
        {
            loggerService.ReportInfo("No username or password provided to make a local admin account");
            return true;
        }

        try
        {
            // The decrypted bytes are decoded as UTF-8 text, so the value must have been UTF-8
            // before protection; a decryption failure lands in the catch below.
            var protectedPassword = Encoding.UTF8.GetString(_dataProtectionService.Unprotect(fallbackPassword));
            using (var machineDirectory = new DirectoryEntry($"WinNT://{Environment.MachineName}"))
            {
                // Checked first so that an existing account of that name is never given a new
                // password or group membership.
                if (FallbackUserExists(machineDirectory, fallbackUsername))
                {
                    loggerService.ReportError(
                        $"There is already an existing user with the fallback username [{fallbackUsername}], will not modify.");
                    return false;
                }

                using (var user = machineDirectory.Children.Add(fallbackUsername, "user"))
                {
                    user.Invoke("SetPassword", protectedPassword);
                    user.Invoke("Put", "Description", "Fallback User from PowerSyncPro");
                    // The account is committed before the group step because the group Add below
                    // needs the saved user's Path.
                    user.CommitChanges();
                    // The group is looked up by the well-known SID for the local Administrators
                    // group rather than by name, which avoids depending on localized group names.
                    using (var directoryEntry =
                           DirectoryGroupLocator.FindGroupBySid(Environment.MachineName, "S-1-5-32-544"))
                    {
                        if (directoryEntry != null)
                        {
                            // If the path is empty, the account stays created but without admin
                            // membership; only an error is logged.
                            if (string.IsNullOrWhiteSpace(user.Path))
                            {
                                loggerService.ReportError(
                                    "newUserEntry.Path is null or empty. Unable to add user to Administrators group.");
                            }
                            else
                            {
                                directoryEntry.Invoke("Add", user.Path);
                                loggerService.ReportInfo($"Created fallback user: {fallbackUsername}");
                            }
                        }
                        else
                        {
                            loggerService.ReportError("Could not find the local Administrators group by SID!");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            loggerService.ReportError(ex, "Could not create fallback local admin account");
        }

        return true;
    }

    public void RemoveSignature(string fallbackUsername, ILoggingContext loggerService)
    {
        if (string.IsNullOrEmpty(fallbackUsername))
            return;

        try
        {
            // The machine is bound here with the ",computer" class suffix, and Children.Find below
            // still searches by name and the "user" class.
            using (var machineDirectory = new DirectoryEntry($"WinNT://{Environment.MachineName},computer"))
            {
                if (FallbackUserExists(machineDirectory, fallbackUsername))
                    using (var user = machineDirectory.Children.Find(fallbackUsername, "user"))
                    {
                        if (user != null)
                        {
                            // Removing the entry from the machine's Children deletes the account
                            // itself, not just one group membership.
                            machineDirectory.Children.Remove(user);
                            loggerService.ReportInfo("Removed fallback local admin account");
                        }
                    }
            }
        }
        catch (Exception ex)
        {
            loggerService.ReportError(ex, "Could not remove fallback local admin account");
        }
    }
}
