using System;

using Quartz;

using System.DirectoryServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace ServiceDiscovery
{
    public class DirectoryEntryFactory : IListProvider
    {
        #region Fields...

        private static uint accountFlags;
        private static string searchFilter, searchAttribute;

        private readonly ConnectionSettings settings;

        #endregion

        private bool isEnabled = true;

        public DirectoryEntryFactory(ConnectionSettings settings)
        {
            this.settings = settings;
        }

        #region Class methods...

        private DirectoryEntry CreateDirectoryEntry()
        {
            // The trailing slash joins the server to the container path; a null Domain leaves no
            // server part in the URL.
            var server = this.settings is not null ? this.settings.Domain : null;
            if (server != null)
                server = server + "/";
            var containerPath = this.settings is not null ? this.settings.ContainerPath : null;
            if (containerPath == null)
                containerPath = this.GetServicesContainerPath(server);
            var path = "LDAP://" + server + containerPath;
            var userName = this.settings is not null ? this.settings.UserName : null;
            var password = this.settings is not null ? this.settings.Password : null;
            return new DirectoryEntry(path, userName, password);
        }

        private string GetServicesContainerPath(string server)
        {
            using var rootEntry = new DirectoryEntry("LDAP://" + server + "RootDSE", this.settings is not null ? this.settings.UserName : null, this.settings is not null ? this.settings.Password : null);
            // Loads only this attribute into the property cache before it is read.
            rootEntry.RefreshCache(new[] { "configurationNamingContext" });
            var configurationContext = rootEntry.Properties["configurationNamingContext"]?.Value?.ToString();

            // A missing context would otherwise yield an invalid Services path.
            if (configurationContext == null)
                throw new Exception("Could not load the Configuration Naming Context");

            return "CN=Services," + configurationContext;
        }

        #endregion

    }
}
