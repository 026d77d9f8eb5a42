/*
 * Plain holder for LDAP connection values; a null member makes DirectoryEntryFactory fall back to
 * defaults.
 */
namespace ServiceDiscovery
{
    public class ConnectionSettings
    {
        #region Properties...

        public ConnectionSettings()
        {
        }

        public string ContainerPath { get; set; }
        public string ServiceCN { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        #endregion

    }
}
