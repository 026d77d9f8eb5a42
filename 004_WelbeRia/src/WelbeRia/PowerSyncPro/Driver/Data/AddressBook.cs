/*
 * Plain data holder for one address book entry, linked to a directory and a tenant through the
 * integer ids DirectoryId and TenantId.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data;

public class AddressBook
{
    public int DirectoryId { get; set; }

    public string DisplayName { get; set; }

    public string Name { get; set; }

    public bool IsSystem { get; set; }

    public string QueryFilter { get; set; }

    public string ObjectUid { get; set; }

    public string DistinguishedName { get; set; }

    public int TenantId { get; set; }
}
