/*
 * Rewrites the permissions on each local Windows file share by mapping the security identifiers in
 * each share's security descriptor to the identities that a document repository resolves them to.
 * Handle reads the share names from the registry and passes each one to UpdateFileShare.
 * UpdateFileShare reads the share's descriptor through the network share API and turns it into
 * SDDL text so it can be edited as a RawSecurityDescriptor. It writes the descriptor back only
 * when TranslateSecurityDescriptor reports a change. The repository passed to Handle is kept in a
 * field so that the translate methods can resolve identifiers without passing it along.
 */
namespace Migration
{
    using Microsoft.Win32;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System;

    internal class FileShareSecurityUpdater : IHandler
    {
        /// <summary>
        /// This is set at the start of each Handle call, and the Translate methods read it, so they
        /// only work once Handle has stored a repository.
        /// </summary>
        private IDocumentRepository objectIdentityTranslationTracker;
        private IDocumentRepository ObjectIdentityTranslationTracker
        {
            get => this.objectIdentityTranslationTracker; 
            set => this.objectIdentityTranslationTracker = value;
        }

        public void Handle(MigrationMode direction, IDocumentRepository objectIdentityTranslationTracker, ILoggingContext logService)
        {
            this.ObjectIdentityTranslationTracker = objectIdentityTranslationTracker;
            // A null result means the Shares key was missing or reading it threw. An existing key
            // with no values gives an empty list, so nothing is updated and nothing is logged.
            List<string>? fileshares = this.GetFileShares();
            if (fileshares == null)
            {
                logService.ReportInfo("Could not find any fileshares to migrate");
                return;
            }

            foreach (var fileshare in fileshares)
            {
                // Each share is caught on its own, so an exception on one share is logged and the
                // remaining shares are still processed.
                try
                {
                    this.UpdateFileShare(fileshare, direction, logService);
                }
                catch (Exception ex)
                {
                    logService.ReportError(ex, "Unexpected error updating fileshare {0}", fileshare);
                }
            }
        }

        private List<string>? GetFileShares()
        {
            try
            {
                using var fileshareKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\LanmanServer\\Shares");
                if (fileshareKey == null)
                {
                    return null;
                }

                var fileshares = new List<string>();
                // Each registry value name under this key is a share name, so the value data is
                // not read.
                string[] fileshareNames = fileshareKey.GetValueNames();
                for (int fileshareIndex = 0; fileshareIndex < fileshareNames.Length; fileshareIndex++)
                {
                    var fileshareName = fileshareNames[fileshareIndex];
                    fileshares.Add(fileshareName);
                }

                return fileshares;
            }
            catch (Exception)
            { }
            return null;
        }

        private void UpdateFileShare(string fileshare, MigrationMode direction, ILoggingContext logService)
        {
            // Level 502 returns a buffer that holds the share details, including a pointer to its
            // security descriptor.
            var infoError = NativeDevice.NetShareGetInfo("localhost", fileshare, 502, out var infoPointer);
            if (infoError != 0)
            {
                logService.ReportError("Could not get File Share information for {0}. Error code: 0x{1}", fileshare, infoError.ToString("X"));
                return;
            }

            var shareInfo502 = (NativeDevice.ShareInfo502)Marshal.PtrToStructure(infoPointer, typeof(NativeDevice.ShareInfo502))!;

            if (shareInfo502.SecurityDescriptor == IntPtr.Zero)
            {
                logService.ReportInfo("File Share {0} has no security descriptor to update", fileshare);
                return;
            }

            // The descriptor pointer points into the buffer from NetShareGetInfo, so it must be
            // turned into SDDL text before that buffer is freed on the next line. The flags
            // request the owner, group, DACL and SACL together, so that all four can be edited.
            var tryConvert = NativeDevice.ConvertSecurityDescriptorToStringSecurityDescriptor(shareInfo502.SecurityDescriptor, 1 /* SDDL_REVISION_1 */, NativeDevice.SecurityInformationFlags.OWNER_SECURITY_INFORMATION | NativeDevice.SecurityInformationFlags.GROUP_SECURITY_INFORMATION | NativeDevice.SecurityInformationFlags.DACL_SECURITY_INFORMATION | NativeDevice.SecurityInformationFlags.SACL_SECURITY_INFORMATION, out var ssdl, out var _);
            NativeDevice.NetApiBufferFree(infoPointer);

            if (!tryConvert)
            {
                logService.ReportError("Could not get the Security Descriptor SSDL for {0}", fileshare);
                return;
            }

            // Editing goes through the SDDL string rather than the native pointer, so the managed
            // descriptor owns its own copy of the data.
            var securityDescriptor = new RawSecurityDescriptor(ssdl);
            // When nothing was translated, the share is left untouched and no success message is
            // logged.
            if (this.TranslateSecurityDescriptor(securityDescriptor, direction))
            {
                var updateSSDL = securityDescriptor.GetSddlForm(AccessControlSections.All);
                IntPtr pSD;
                UIntPtr pdwSize;
                // This builds a new native descriptor from the edited SDDL. That memory comes from
                // LocalAlloc, which is why it is released with LocalFree below.
                if (NativeDevice.ConvertStringSecurityDescriptorToSecurityDescriptor(updateSSDL, 1 /* SDDL_REVISION_1 */, out pSD, out pdwSize))
                {
                    var securityInfo = new NativeDevice.ShareInfo1501()
                    {
                        Reserved = 0,
                        SecurityDescriptor = pSD
                    };

                    // Level 1501 replaces only the share's security descriptor. A nonzero return
                    // is the API error code, which is logged in hex.
                    var testSet = NativeDevice.NetShareSetInfo("localhost", fileshare, 1501 /*SHARE_INFO_1501 set complete security desc*/, ref securityInfo, out var _);
                    if (testSet == 0)
                    {
                        logService.ReportInfo("Repermissioned File Share: {0}", fileshare);
                    }
                    else
                    {
                        logService.ReportError("Could not save updated File Share permissions for {0}. Error code: 0x{1}", fileshare, testSet.ToString("X"));
                    }

                    // This runs whether or not the save succeeded, because the native descriptor
                    // is only needed for the NetShareSetInfo call.
                    NativeDevice.LocalFree(pSD);
                }
                else
                {
                    logService.ReportError("Could not convert updated SSDL to Security Descriptor. File Share {0}", fileshare);
                }
            }

        }

        /// <summary>
        /// The |= operator does not short-circuit, so every part is translated even after an
        /// earlier part reports a change. The owner and group are replaced only in AddAndRemove
        /// mode. In other modes only the ACLs are changed.
        /// </summary>
        private bool TranslateSecurityDescriptor(RawSecurityDescriptor securityDescriptor, MigrationMode direction)
        {
            bool modified = false;
            if (direction == MigrationMode.AddAndRemove)
            {
                modified |= this.TranslateGroup(securityDescriptor);
                modified |= this.TranslateOwner(securityDescriptor);
            }

            if (securityDescriptor.DiscretionaryAcl != null)
            {
                modified |= this.TranslateAcl(securityDescriptor.DiscretionaryAcl, direction);
            }
            if (securityDescriptor.SystemAcl != null)
            {
                modified |= this.TranslateAcl(securityDescriptor.SystemAcl, direction);
            }

            return modified;
        }

        /// <summary>
        /// Resolve returns the mapped SID string or null. The group is replaced only when the SID
        /// passes IsTranslatable and a mapping exists. TranslateOwner below follows the same steps
        /// for the owner.
        /// </summary>
        private bool TranslateGroup(RawSecurityDescriptor securityDescriptor)
        {
            var groupSID = securityDescriptor.Group?.Value;
            if (groupSID != null)
            {
                if (SidStringValidator.IsTranslatable(groupSID))
                {
                    var translatedGroup = this.ObjectIdentityTranslationTracker.Resolve(groupSID);
                    if (translatedGroup != null)
                    {
                        securityDescriptor.Group = new SecurityIdentifier(translatedGroup);
                        return true;
                    }
                }
            }

            return false;
        }

        private bool TranslateOwner(RawSecurityDescriptor securityDescriptor)
        {
            var ownerSID = securityDescriptor.Owner?.Value;
            if (ownerSID != null)
            {
                if (SidStringValidator.IsTranslatable(ownerSID))
                {
                    var translatedOwner = this.ObjectIdentityTranslationTracker.Resolve(ownerSID);
                    if (translatedOwner != null)
                    {
                        securityDescriptor.Owner = new SecurityIdentifier(translatedOwner);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only KnownAce entries are considered, and other ACE types are left as they are. Each
        /// matched entry gets a copy holding the new SID, so the original entry is not changed. In
        /// AddAndRemove mode the original is also removed, and in other modes both the old and new
        /// identities keep access.
        /// </summary>
        private bool TranslateAcl(RawAcl acl, MigrationMode direction)
        {
            var newAccessRules = new List<GenericAce>();
            // Indexes are pushed in ascending order, so popping them removes the highest index
            // first. For example, with matches at 1 and 3, removing 1 first would shift the entry
            // at 3 down to 2, and the second removal would then delete the wrong entry.
            var accessRulesToRemove = new Stack<int>();

            for (int ruleIndex = 0; ruleIndex < (acl?.Count ?? 0); ruleIndex++)
            {
                var rule = acl![ruleIndex];
                var accessControlRule = rule as KnownAce;
                if (accessControlRule != null)
                {
                    if (accessControlRule.SecurityIdentifier != null)
                    {
                        var ruleValue = accessControlRule.SecurityIdentifier.Value;
                        if (SidStringValidator.IsTranslatable(ruleValue))
                        {
                            var newIdentity = this.ObjectIdentityTranslationTracker.Resolve(ruleValue);
                            if (newIdentity != null)
                            {
                                if (direction == MigrationMode.AddAndRemove)
                                {
                                    accessRulesToRemove.Push(ruleIndex);
                                }
                                var newRule = rule.Copy() as KnownAce;
                                if (newRule != null)
                                {
                                    newRule.SecurityIdentifier = new SecurityIdentifier(newIdentity);
                                    newAccessRules.Add(newRule);
                                }
                            }
                        }
                    }
                }
            }

            // This is computed before any edits. In AddAndRemove mode every pushed index also has
            // a copied entry, so a change is reported exactly when at least one entry was matched.
            bool modified = newAccessRules.Count > 0 || accessRulesToRemove.Count > 0;
            while (accessRulesToRemove.Count > 0)
            {
                acl!.RemoveAce(accessRulesToRemove.Pop());
            }

            foreach (var newAccessRule in newAccessRules)
            {
                // Inserting at the current count adds each translated entry to the end of the ACL,
                // after all the entries that remain.
                acl!.InsertAce(acl.Count, newAccessRule);
            }

            return modified;
        }
    }
}
