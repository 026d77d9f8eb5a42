/*
 * Helpers for directory account handling: splitting a typed account name into domain and user
 * parts, lazily enumerating a concurrent queue, and filling a caller-supplied attributes object
 * from the account found by SID.
 */
namespace DirectorySync {
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.DirectoryServices.AccountManagement;

    public static class AccountNameParser {
        /// <summary>
        /// Backslash form is checked first, so "CORP\a@b" yields Domain "CORP" and UserName "a@b";
        /// a null name returns an empty credentials object.
        /// </summary>
        public static LdapCredentials ParseAccountName(string accountName) {
            LdapCredentials credential =
                new LdapCredentials();
            if (accountName != null) {
                if (accountName.Contains("\\")) {
                    string[] userParts =
                        accountName.Split("\\");
                    if (userParts.Length > 1) {
                        credential.Domain =
                            userParts[0];
                        credential.UserName =
                            userParts[1];
                    } else {
                        credential.UserName =
                            accountName;
                    }
                } else {
                    string[] userParts =
                       accountName.Split("@");
                    if (userParts.Length > 1) {
                        credential.Domain =
                            userParts[1];
                        credential.UserName =
                            userParts[0];
                    } else {
                        credential.UserName =
                            accountName;
                    }
                }
            }
            return credential;
        }
    }

    public static class ConcurrentQueueExtensions {
        /// <summary>
        /// Iteration is deferred until the caller enumerates, then walks the queue's own enumerator
        /// without removing items.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this System.Collections.Concurrent.ConcurrentQueue<T> queue) {
            foreach (var item in queue) {
                yield return item;
            }
        }
    }

    public static class UserPrincipalExtensions {
        public static void FillUserDetails(this PrincipalContext context, string sid, UserAttributes attributes) {
            UserPrincipal user = UserPrincipal
                .FindByIdentity(context, IdentityType.Sid, sid);
            // When no account matches the SID, attributes is left untouched, so Exists keeps
            // whatever value it had.
            if (user != null) {
                using (DirectoryEntry userEntry = DirectoryEntryFactory.Create(user.GetUnderlyingObject())) {
                    if (userEntry != null) {
                        var distinguishedName = userEntry.Properties["distinguishedName"].Value;
                        if (distinguishedName != null) {
                            attributes.Domain = DnParser.ToDomain(distinguishedName.ToString());
                        }
                    }
                }

                // UserPrincipalName and Exists are set even when the underlying entry or its
                // distinguishedName is missing and Domain stays unset.
                attributes.UserPrincipalName = user.UserPrincipalName;
                attributes.Exists = true;
            }
        }
    }
}
