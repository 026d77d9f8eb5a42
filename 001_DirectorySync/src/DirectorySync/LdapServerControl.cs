/*
 * Defines a directory control that callers attach to LDAP requests: a fixed OID, no value payload,
 * marked critical and server-side.
 */
namespace DirectorySync {
    using System.Collections.Concurrent;
    using System.DirectoryServices;
    using System.DirectoryServices.AccountManagement;

    internal class LdapServerControl : global::System.DirectoryServices.Protocols.DirectoryControl {
        public LdapServerControl()
            :
                base(
                    "1.2.840.113556.1.4.2064",
                    (byte[])null,
                    true,
                    true) {
        }

    }
}
