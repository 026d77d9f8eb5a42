/*
 * Collects the outcome of exporting one object: a flag for each kind of failure, plus the
 * resulting uid, name, container and distinguished name.
 */
namespace WelbeRia.PowerSyncPro.Driver;

public class ExportObjectOutput
{
    public bool FailedToGetOrCreateObject { get; set; }

    public bool MoveFailed { get; set; }

    public string ExportObjectUid { get; set; }

    public string Name { get; set; }

    public string Container { get; set; }

    public string DistinguishedName { get; set; }

    /// <summary>
    /// Get-only and created empty with the object, so callers add failed ids to this set instead of
    /// replacing it, and duplicates collapse.
    /// </summary>
    public HashSet<int> FailedDirectoryAttributeIds { get; } = new();

    public HashSet<Guid> FailedLinkedObjects { get; } = new();

    public bool RetryUpdateLater { get; set; }

    public bool FailedToGetOrRenameContactToConvert { get; set; }

    public bool ContactConversionFailed { get; set; }

    public bool FailedToEnforceProxyAddressRules { get; set; }
}
