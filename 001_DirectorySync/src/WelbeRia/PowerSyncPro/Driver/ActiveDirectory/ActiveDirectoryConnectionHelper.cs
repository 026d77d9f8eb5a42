/*
 * Creates and tracks the directory connections used by the Active Directory driver: DirectoryEntry
 * objects addressed by LDAP paths, and LdapConnection objects for protocol-level access. Every
 * DirectoryEntry built by the CreateDirectoryEntry overloads, or handed to KeepTrackOf, goes into
 * one shared list, and Dispose releases them all. The authentication flags depend on the SSL
 * setting and can be widened per call, as the deleted-objects entry does with FastBind.
 * AttemptConnection checks a server by binding a test entry, retrying only when access is denied.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Threading;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory;

public class ActiveDirectoryConnectionHelper : ITransient, IDisposable, IActiveDirectoryConnectionHelper
{
    #region Fields

    /// <summary>
    /// Shared by every creation path; entries returned to callers are disposed when this helper is
    /// disposed, so callers must stop using them before then.
    /// </summary>
    private readonly List<DirectoryEntry> _entries = new List<DirectoryEntry>();

    private readonly IServerValidator validator;

    #endregion

    public ActiveDirectoryConnectionHelper(IServerValidator serverValidation)
    {
        validator = serverValidation;
    }

    private string BuildAdsPath(string domainControllerName,
        int portNumber, string legacyDistinguishedName)
    {
        if (!string.IsNullOrEmpty(legacyDistinguishedName))
        {
            if (legacyDistinguishedName.StartsWith("LDAP://"))
            {
                return legacyDistinguishedName;
            }
        }

        return "LDAP://" + (string.IsNullOrEmpty(domainControllerName)
            ? string.Empty
            : domainControllerName + portNumber.ToPortString() + "/") + legacyDistinguishedName;
    }

    public string BuildAdsPath(string server, int port)
    {
        return "LDAP://" + (!string.IsNullOrEmpty(server) ? server + port.ToPortString() : string.Empty);
    }

    public DirectoryEntry CreateDirectoryEntry(DirectoryConnectionData directoryConnection)
    {
        var directoryEntry = new DirectoryEntry(
            BuildAdsPath(directoryConnection.ServerName, directoryConnection.PortNumber),
            directoryConnection.UserName, directoryConnection.Password,
            GetAuthenticationType(directoryConnection.UseSsl));

        _entries.Add(directoryEntry);

        return directoryEntry;
    }

    /// <summary>
    /// Creates a DirectoryEntry instance that can be used to query for objects that have been deleted in the AD database
    /// </summary>
    public DirectoryEntry CreateEntryForDeletedObjects(DirectoryConnectionData directoryConnection,
        string namingContext)
    {
        return CreateDirectoryEntry(directoryConnection,
            $"<WKGUID={ActiveDirectoryConstants.GuidDeletedObjectsContainerW}," + namingContext,
            AuthenticationTypes.FastBind);
    }


    public DirectoryEntry CreateEntryForPartitions(DirectoryConnectionData directoryConnection,
        string configurationNamingContext)
    {
        return CreateDirectoryEntry(directoryConnection, "LDAP://CN=Partitions," + configurationNamingContext);
    }


    public DirectoryEntry CreateDirectoryEntry(DirectoryConnectionData directoryConnection, string path)
    {
        return CreateDirectoryEntry(directoryConnection.ServerName, directoryConnection.PortNumber,
            directoryConnection.UseSsl,
            directoryConnection.UserName, directoryConnection.Password, path);
    }

    private DirectoryEntry CreateDirectoryEntry(DirectoryConnectionData directoryConnection, string path,
        AuthenticationTypes authenticationType)
    {
        return CreateDirectoryEntry(directoryConnection.ServerName, directoryConnection.PortNumber,
            directoryConnection.UseSsl,
            directoryConnection.UserName, directoryConnection.Password, path, authenticationType);
    }

    /// <summary>
    /// Central overload that all path-based entry creation reaches; the extra flags are combined
    /// with, not substituted for, those from GetAuthenticationType.
    /// </summary>
    private DirectoryEntry CreateDirectoryEntry(string server, int port, bool useSsl, string userName,
        string password, string path,
        AuthenticationTypes authenticationType = AuthenticationTypes.None)
    {
        var directoryEntry = new DirectoryEntry(BuildAdsPath(server, port, path), userName,
            password, GetAuthenticationType(useSsl) | authenticationType);

        _entries.Add(directoryEntry);

        return directoryEntry;
    }

    /// <summary>
    /// With SSL the bind uses SecureSocketsLayer; without it the bind asks for Secure with Signing
    /// and Sealing. ServerBind is set in both cases.
    /// </summary>
    private AuthenticationTypes GetAuthenticationType(bool ssl)
    {
        return ssl
            ? AuthenticationTypes.ServerBind | AuthenticationTypes.SecureSocketsLayer
            : AuthenticationTypes.ServerBind | AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing;
    }

    public LdapConnection CreateAndConfigureLdapConnection(DirectoryConnectionData directory)
    {
        var userInfo = ActiveDirectoryUserHelper.GetUserInfo(directory.UserName);

        // The user name is split by GetUserInfo into user and domain parts for the credential,
        // rather than being passed whole as DirectoryEntry does.
        var networkCredential = new NetworkCredential(userInfo.Username, directory.Password, userInfo.Domain);

        return CreateAndConfigureConnection(directory.ServerName, directory.PortNumber, directory.UseSsl,
            networkCredential);
    }

    public LdapConnection CreateAndConfigureConnection(string domainControllerName, int port,
        bool ssl, NetworkCredential credential)
    {
        var ldapDirectoryIdentifier = new LdapDirectoryIdentifier(domainControllerName, GetPortNumber(port, ssl));

        // The returned connection is not added to _entries, so Dispose here does not release it;
        // the caller owns it.
        var directoryConnection = new LdapConnection(ldapDirectoryIdentifier, credential)
        {
            AuthType = AuthType.Negotiate
        };
        directoryConnection.SessionOptions.ProtocolVersion = 3;
        if (ssl)
            directoryConnection.SessionOptions.SecureSocketLayer = true;
        return directoryConnection;
    }

    /// <summary>
    /// A port of 0 selects the default: 389 without SSL, 636 with SSL. Any nonzero port is used as
    /// given.
    /// </summary>
    private int GetPortNumber(int port, bool ssl)
    {
        if (port != 0) return port;
        return !ssl ? 389 : 636;
    }

    public void KeepTrackOf(DirectoryEntry directoryEntry)
    {
        _entries.Add(directoryEntry);
    }

    public void AttemptConnection(DirectoryConnectionData directoryConnectionData)
    {
        AttemptConnection(directoryConnectionData.ServerName, directoryConnectionData.PortNumber, directoryConnectionData.UseSsl,
            directoryConnectionData.UserName, directoryConnectionData.Password);
    }
    
    private void AttemptConnection(
        string server, int port, bool ssl,
        string username, string password)
    {
        // Up to five attempts, with a 500 ms pause after each access-denied failure.
        var tries = 5;
        do
        {
            DirectoryEntry entryToTest = null;
            try
            {
                if (ssl)
                {
                    // The certificate and host name are validated before any bind, so a validator
                    // failure is thrown straight out through the catch without a retry.
                    validator.VerifyServerCertificateAndHostName(server, port);    // Only verify over an ssl connection
                }
                entryToTest = CreateDirectoryEntry(server, port, ssl,
                    username, password, "SystemDSSettings");
                // Reading an attribute forces the entry to actually bind, which is what makes this
                // a connection test.
                entryToTest.RefreshCache(new[] { ActiveDirectoryConstants.SupportedExtensions });
                break;
            }
            catch (Exception e)
            {
                // A failed test entry is disposed and removed from tracking so it is neither
                // reused nor disposed a second time.
                if (entryToTest != null)
                {
                    entryToTest.Dispose();
                    _entries.Remove(entryToTest);
                }
                // Only an exception whose message is exactly "Access is denied." is retried; every
                // other exception is rethrown at once.
                if (e.Message != "Access is denied.") throw;
                Thread.Sleep(500);
            }
        } while (--tries > 0);
    }

    public void Dispose()
    {
        foreach (var entry in _entries)
            entry?.Dispose();
    }
}
