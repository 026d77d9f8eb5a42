/*
 * Carries import settings: the directory name, next USN, a full-import flag, and the attribute
 * names to import for each object type.
 */
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.Driver;

public class ImportObjectsRemoteData
{
    public string DirectoryName { get; set; }

    public long NextUsn { get; set; }

    public bool IsFullImport { get; set; }

    public Dictionary<ObjectType, List<string>> ObjectAttributesToImport { get; set; }
}
