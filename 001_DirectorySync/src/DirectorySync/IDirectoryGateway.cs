using System;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Net;

namespace DirectorySync
{
    public interface IDirectoryGateway : IDisposable
    {
        void ResetContext(DirectoryContext context);

        DirectoryEntry FindEntry(DirectoryContext context);

        DirectoryEntry GetEntry(DirectoryContext context, string path);

        DirectoryEntry OpenEntry(DirectoryContext context, string path);

        LdapConnection CreateLdapConnection(DirectoryContext context);

        LdapConnection ConnectLdap(string server, int port, bool useSsl, NetworkCredential credential);

        void ReleaseEntry(DirectoryEntry entry);

        DirectoryEntry FindEntry(DirectoryContext context, string filter);
    }
}
