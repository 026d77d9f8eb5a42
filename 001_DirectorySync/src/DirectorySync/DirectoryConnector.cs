/*
 * Opens directory entries and LDAP connections to the server described by a DirectoryContext. Each
 * DirectoryEntry created here goes into a list, and Dispose releases them together. The overloads
 * that take a path all lead to the private seven-argument FindEntry, which joins the bind flags
 * chosen by the SSL setting with any extra flags and builds the ADsPath. ResetContext binds to
 * RootDSE and retries until a read succeeds. ConnectLdap returns LdapConnection objects without
 * tracking them, so the caller owns them.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Threading;

#nullable disable
namespace DirectorySync
{
    public class DirectoryConnector : IDeletedObjectQuery, IDisposable, IDirectoryGateway
    {
        private readonly IMessageSender messageSender;
        /// <summary>
        /// Holds the entries that Dispose releases; ResetContext disposes and removes the entry of
        /// each failed attempt.
        /// </summary>
        private readonly List<DirectoryEntry> entries = new List<DirectoryEntry>();

        public DirectoryConnector(IMessageSender messageSender)
        {
            this.messageSender = messageSender;
        }

        private string BuildLdapPath(
          string server,
          int port,
          string path)
        {
            if (path != null)
            {
                if (path.StartsWith("LDAP://"))
                    return path;
            }
            return "LDAP://" + (string.IsNullOrEmpty(server) ? string.Empty : server + port.ToPortSuffix() + "/") + path;
        }

        public string BuildLdapPath(string server, int port) => "LDAP://" + (string.IsNullOrEmpty(server) ? string.Empty : server + port.ToPortSuffix());

        public DirectoryEntry FindEntry(DirectoryContext context)
        {
            // Binds to the server root with only the SSL-dependent flags and records the entry for
            // Dispose.
            DirectoryEntry first = new DirectoryEntry(this.BuildLdapPath(context.Server, context.Port), context.Username, context.Password, this.GetAuthenticationTypes(context.UseSsl));
            this.entries.Add(first);
            return first;
        }

        public DirectoryEntry GetEntry(
          DirectoryContext context,          string distinguishedName)
        {
            // FastBind is added to the usual flags, and "DC=corp,DC=local" becomes "CN=Deleted
            // Objects,DC=corp,DC=local".
            return this.FindEntry(context, "CN=Deleted Objects," + distinguishedName, AuthenticationTypes.FastBind);
        }

        public DirectoryEntry OpenEntry(
          DirectoryContext context,          string configurationNamingContext)
        {
            return this.FindEntry(context, "CN=Partitions," + configurationNamingContext);
        }

        public DirectoryEntry FindEntry(
          DirectoryContext context,          string path)
        {
            return this.FindEntry(context.Server, context.Port, context.UseSsl, context.Username, context.Password, path, AuthenticationTypes.None);
        }

        private DirectoryEntry FindEntry(
          DirectoryContext context,          string path,          AuthenticationTypes authenticationTypes)
        {
            return this.FindEntry(context.Server, context.Port, context.UseSsl, context.Username, context.Password, path, authenticationTypes);
        }

        private DirectoryEntry FindEntry(
          string server,
          int port,
          bool useSsl,
          string username,
          string password,
          string path,
          AuthenticationTypes authenticationTypes = AuthenticationTypes.None)
        {
            // Extra flags are OR-ed onto the SSL-dependent set, so a caller can add bind options
            // but never remove the base ones.
            DirectoryEntry first = new DirectoryEntry(this.BuildLdapPath(server, port, path), username, password, GetAuthenticationTypes(useSsl) | authenticationTypes);
            this.entries.Add(first);
            return first;
        }

        public LdapConnection CreateLdapConnection(DirectoryContext context)
        {
            // AccountNameParser splits the account name into the user and domain parts that
            // NetworkCredential takes separately.
            LdapCredentials credentials = AccountNameParser.ParseAccountName(context.Username);
            NetworkCredential credential = new NetworkCredential(credentials.Username, context.Password, credentials.Domain);
            return this.ConnectLdap(context.Server, context.Port, context.UseSsl, credential);
        }

        public LdapConnection ConnectLdap(
          string hostName,
          int port,
          bool useSsl,          NetworkCredential credential)
        {
            // Negotiate authentication is used whether or not SSL is on, and the connection is not
            // bound yet.
            LdapConnection ldapConnection = new LdapConnection(new LdapDirectoryIdentifier(hostName, this.GetPort(port, useSsl)), credential, AuthType.Negotiate);
            ldapConnection.SessionOptions.ProtocolVersion = 3;
            if (useSsl)
                ldapConnection.SessionOptions.SecureSocketLayer = true;
            return ldapConnection;
        }

        private int GetPort(int port, bool useSsl)
        {
            // Port 0 means the default: 389 for plain LDAP, 636 for LDAPS.
            if (port == 0)
            {
                if (!useSsl)
                    return 389;
                return 636;
            }
            return port;
        }

        public void ReleaseEntry(DirectoryEntry entry) => this.entries.Add(entry);

        public void ResetContext(DirectoryContext context) => this.ResetContext(context.Server, context.Port, context.UseSsl, context.Username, context.Password);

        /// <summary>
        /// With SSL the channel itself protects traffic; without it Kerberos or NTLM signing and
        /// sealing are requested, and both sets use ServerBind.
        /// </summary>
        private AuthenticationTypes GetAuthenticationTypes(bool useSsl) => useSsl ? AuthenticationTypes.SecureSocketsLayer | AuthenticationTypes.ServerBind : AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing | AuthenticationTypes.ServerBind;

        private void ResetContext(
          string server,
          int port,
          bool useSsl,
          string username,
          string password)
        {
            // Allows up to five attempts, with 500 ms between them.
            int num = 5;
            do
            {
                DirectoryEntry rootEntry = null;
                try
                {
                    // Called before each SSL attempt, with the same server and port as the bind.
                    if (useSsl)
                        this.messageSender.SendMessage(server, port);
                    rootEntry = this.FindEntry(server, port, useSsl, username, password, "RootDSE");
                    DirectoryEntry directoryEntry1 = rootEntry;
                    string[] strArray = new string[1]
                    {
            "highestCommittedUSN"
                    };
                    // Reading highestCommittedUSN forces the real bind, so success here ends the
                    // loop.
                    directoryEntry1.RefreshCache(strArray);
                    break;
                }
                catch (Exception ex)
                {
                    // Disposes the entry of the failed attempt and drops it from the list, so
                    // Dispose does not touch it again.
                    if (rootEntry != null)
                    {
                        rootEntry.Dispose();
                        this.entries.Remove(rootEntry);
                    }
                    // A failure with exactly this message is rethrown at once and ends the
                    // retries; any other error waits and tries again.
                    if (ex.Message == "The directory service is unavailable.")
                        throw;
                    Thread.Sleep(500);
                }
            }
            while (--num > 0);
        }

        /// <summary>
        /// Disposes every tracked entry and skips null slots.
        /// </summary>
        public void Dispose()
        {
            foreach (DirectoryEntry directoryEntry in this.entries)
            {
                if (directoryEntry != null)
                    directoryEntry.Dispose();
            }
        }
    }
}
