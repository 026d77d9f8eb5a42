using System;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Net;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory;

/// <summary>
/// Creates the directory entries and LDAP connections the drivers use, and disposes the entries it
/// created or was handed when it is disposed.
/// </summary>
public interface IActiveDirectoryConnectionHelper : IDisposable
{
    string BuildAdsPath(string server, int port);

    DirectoryEntry CreateDirectoryEntry(DirectoryConnectionData directoryConnection);

    DirectoryEntry CreateDirectoryEntry(DirectoryConnectionData directoryConnection, string path);

    DirectoryEntry CreateEntryForDeletedObjects(DirectoryConnectionData directoryConnection, string namingContext);

    DirectoryEntry CreateEntryForPartitions(DirectoryConnectionData directoryConnection,
        string configurationNamingContext);

    LdapConnection CreateAndConfigureLdapConnection(DirectoryConnectionData directory);

    LdapConnection CreateAndConfigureConnection(string domainControllerName, int port, bool ssl,
        NetworkCredential credential);

    void KeepTrackOf(DirectoryEntry directoryEntry);

    /// <summary>
    /// Binds with the connection's credentials and throws when the directory cannot be reached.
    /// </summary>
    void AttemptConnection(DirectoryConnectionData directoryConnectionData);
}
