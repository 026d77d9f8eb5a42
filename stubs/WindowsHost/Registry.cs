// Stand-in for Microsoft.Win32.Registry (Windows registry) off Windows: the same names and members
// the agents call, with the values kept in one JSON file per hive (see RegistryStore).
namespace Microsoft.Win32;

public enum RegistryHive
{
    ClassesRoot = unchecked((int)0x80000000),
    CurrentUser = unchecked((int)0x80000001),
    LocalMachine = unchecked((int)0x80000002),
    Users = unchecked((int)0x80000003),
    PerformanceData = unchecked((int)0x80000004),
    CurrentConfig = unchecked((int)0x80000005),
}

public enum RegistryValueKind
{
    None = -1,
    Unknown = 0,
    String = 1,
    ExpandString = 2,
    Binary = 3,
    DWord = 4,
    MultiString = 7,
    QWord = 11,
}

public enum RegistryView
{
    Default = 0,
    Registry64 = 0x100,
    Registry32 = 0x200,
}

public enum RegistryKeyPermissionCheck
{
    Default = 0,
    ReadSubTree = 1,
    ReadWriteSubTree = 2,
}

[Flags]
public enum RegistryValueOptions
{
    None = 0,
    DoNotExpandEnvironmentNames = 1,
}

public static class Registry
{
    public static readonly RegistryKey CurrentUser = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
    public static readonly RegistryKey LocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
    public static readonly RegistryKey ClassesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default);
    public static readonly RegistryKey Users = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Default);
    public static readonly RegistryKey CurrentConfig = RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, RegistryView.Default);

    /// <summary>
    /// Null when the key does not exist; defaultValue when the key exists without the value.
    /// </summary>
    public static object? GetValue(string keyName, string? valueName, object? defaultValue)
    {
        using var key = BaseKey(keyName, out var subKeyName).OpenSubKey(subKeyName);
        return key?.GetValue(valueName, defaultValue);
    }

    public static void SetValue(string keyName, string? valueName, object value) =>
        SetValue(keyName, valueName, value, RegistryValueKind.Unknown);

    /// <summary>
    /// Creates the key path when it is missing.
    /// </summary>
    public static void SetValue(string keyName, string? valueName, object value, RegistryValueKind valueKind)
    {
        using var key = BaseKey(keyName, out var subKeyName).CreateSubKey(subKeyName);
        key.SetValue(valueName, value, valueKind);
    }

    private static RegistryKey BaseKey(string keyName, out string subKeyName)
    {
        ArgumentNullException.ThrowIfNull(keyName);
        var separator = keyName.IndexOf('\\');
        var hiveName = separator < 0 ? keyName : keyName.Substring(0, separator);
        subKeyName = separator < 0 ? string.Empty : keyName.Substring(separator + 1);
        return hiveName.ToUpperInvariant() switch
        {
            "HKEY_CURRENT_USER" => CurrentUser,
            "HKEY_LOCAL_MACHINE" => LocalMachine,
            "HKEY_CLASSES_ROOT" => ClassesRoot,
            "HKEY_USERS" => Users,
            "HKEY_CURRENT_CONFIG" => CurrentConfig,
            _ => throw new ArgumentException($"Registry key name must start with a valid base key name: {keyName}", nameof(keyName)),
        };
    }
}
