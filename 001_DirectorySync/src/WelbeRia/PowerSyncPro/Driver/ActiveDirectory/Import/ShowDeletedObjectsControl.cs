using System.DirectoryServices.Protocols;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Import;

/// <summary>
/// The show-recycled control (LDAP_SERVER_SHOW_RECYCLED_OID): with the recycle bin on, deleted
/// objects are returned as well as those only marked deleted.
/// </summary>
public class ShowDeletedObjectsControl : DirectoryControl
{
    public ShowDeletedObjectsControl() : base("1.2.840.113556.1.4.2064", null, true, true)
    {
    }
}
