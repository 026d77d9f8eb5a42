/*
 * Holds the ids that link one object to its drive and site, plus a display name.
 */
using System.Text.Json.Serialization;


namespace WelbeRia.PowerSyncPro.Driver.EntraId.Discovery;

public class OneDriveDetails
{
    public string ObjectId { get; set; }

    public string DriveId { get; set; }

    public string DisplayName { get; set; }

    public string SiteId { get; set; }
}
