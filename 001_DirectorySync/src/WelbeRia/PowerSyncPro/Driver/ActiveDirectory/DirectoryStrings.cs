namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory;

/// <summary>
/// Search filters.
/// </summary>
public static class DirectoryStrings
{
    /// <summary>
    /// Every class in the schema.
    /// </summary>
    public const string ANY = "(objectClass=classSchema)";
}
