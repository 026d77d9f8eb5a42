/*
 * Plain data holder for one drive item found during discovery, keeping its ids, tags, timestamps,
 * size, hash, item type and SharePoint list links. The nullable value fields can stay null when no
 * value was set.
 */
using System.Text.Json.Serialization;

namespace WelbeRia.PowerSyncPro.Driver.EntraId.Discovery;

public class DriveItemDetails
{
    public String Id { get; set; }

    public String Name { get; set; }

    public String SpecialFolderId { get; set; }

    public String ETag { get; set; }

    public String CTag { get; set; }

    public DateTimeOffset? CreatedDateTime { get; set; }

    public DateTimeOffset? LastModifiedDateTime { get; set; }

    public String WebUrl { get; set; }

    /// <summary>
    /// Null means no size was set, which is different from zero.
    /// </summary>
    public long? Size { get; set; }

    public String CreatedByDisplayName { get; set; }

    public String LastModifiedByDisplayName { get; set; }

    public String ParentId { get; set; }

    public String QuickXorHash { get; set; }

    public DriveItemType ItemType { get; set; }

    public Guid? SharepointListItemUniqueId { get; set; }

    public Guid? SharePointListId { get; set; }

    public String WebDavUrl { get; set; }

    public int? SharePointListItemId { get; set; }

    public string PackageType { get; set; }

    /// <summary>
    /// Null when no depth was recorded.
    /// </summary>
    public int? FolderDepth { get; set; }

    public int? ChildCount { get; set; }

    /// <summary>
    /// Defaults to false, so an item counts as present unless this is set.
    /// </summary>
    public bool IsDeleted { get; set; }
}
