namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory;

/// <summary>
/// Object classes searched for by name.
/// </summary>
public static class DirectoryObjectClass
{
    public const string ADDRESS_BOOK = "addressBookContainer";
}
