// Stand-in for Microsoft.Win32.RegistryKey off Windows: a handle on one key of the file-backed
// hives in RegistryStore, with the members the agents call and the registry's rules for them
// (read-only handles refuse writes, values keep their kind, missing keys open as null). Access
// control lists are refused as on any non-Windows host.
using System.Security.AccessControl;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.Win32;

public sealed class RegistryKey : MarshalByRefObject, IDisposable
{
    private const RegistryRights WriteRights = RegistryRights.SetValue | RegistryRights.CreateSubKey |
        RegistryRights.Delete | RegistryRights.ChangePermissions | RegistryRights.TakeOwnership;

    private readonly RegistryHive _hive;
    private readonly string[] _path;
    private readonly bool _writable;

    private RegistryKey(RegistryHive hive, string[] path, bool writable)
    {
        _hive = hive;
        _path = path;
        _writable = writable;
    }

    public string Name => _path.Length == 0 ? HiveName : HiveName + "\\" + string.Join("\\", _path);

    public RegistryView View => RegistryView.Default;

    /// <summary>There is no native key behind a file-backed one, so the handle is invalid.</summary>
    public SafeRegistryHandle Handle => new(IntPtr.Zero, false);

    public int SubKeyCount => Read(node => node.Keys.Count);

    public int ValueCount => Read(node => node.Values.Count);

    private string HiveName => _hive switch
    {
        RegistryHive.ClassesRoot => "HKEY_CLASSES_ROOT",
        RegistryHive.CurrentUser => "HKEY_CURRENT_USER",
        RegistryHive.LocalMachine => "HKEY_LOCAL_MACHINE",
        RegistryHive.Users => "HKEY_USERS",
        RegistryHive.PerformanceData => "HKEY_PERFORMANCE_DATA",
        _ => "HKEY_CURRENT_CONFIG",
    };

    /// <summary>The 32- and 64-bit views are one store here.</summary>
    public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view) => new(hKey, [], true);

    public RegistryKey? OpenSubKey(string name) => OpenSubKey(name, false);

    public RegistryKey? OpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck) =>
        OpenSubKey(name, permissionCheck == RegistryKeyPermissionCheck.ReadWriteSubTree);

    public RegistryKey? OpenSubKey(string name, RegistryRights rights) =>
        OpenSubKey(name, (rights & WriteRights) != 0);

    public RegistryKey? OpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck, RegistryRights rights) =>
        OpenSubKey(name, permissionCheck == RegistryKeyPermissionCheck.ReadWriteSubTree || (rights & WriteRights) != 0);

    public RegistryKey? OpenSubKey(string name, bool writable)
    {
        var path = Combine(name);
        return RegistryStore.Read(HiveName, root => Find(root, path) != null) ? new RegistryKey(_hive, path, writable) : null;
    }

    public RegistryKey CreateSubKey(string subkey) => CreateSubKey(subkey, true);

    public RegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck) =>
        CreateSubKey(subkey, permissionCheck != RegistryKeyPermissionCheck.ReadSubTree);

    public RegistryKey CreateSubKey(string subkey, bool writable)
    {
        var path = Combine(subkey);
        if (RegistryStore.Read(HiveName, root => Find(root, path) == null))
        {
            EnsureWritable();
            RegistryStore.Write(HiveName, root =>
            {
                var node = root;
                foreach (var part in path)
                {
                    if (!node.Keys.TryGetValue(part, out var child))
                    {
                        node.Keys[part] = child = new RegistryNode();
                    }
                    node = child;
                }
                return node;
            });
        }
        return new RegistryKey(_hive, path, writable);
    }

    public void DeleteSubKey(string subkey) => DeleteSubKey(subkey, true);

    public void DeleteSubKey(string subkey, bool throwOnMissingSubKey) =>
        DeleteChild(subkey, throwOnMissingSubKey, node =>
        {
            if (node.Keys.Count > 0)
            {
                throw new InvalidOperationException("Registry key has subkeys and recursive removes are not supported by this method.");
            }
        });

    public void DeleteSubKeyTree(string subkey) => DeleteSubKeyTree(subkey, true);

    public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey) => DeleteChild(subkey, throwOnMissingSubKey, _ => { });

    public void DeleteValue(string name) => DeleteValue(name, true);

    public void DeleteValue(string name, bool throwOnMissingValue)
    {
        EnsureWritable();
        var removed = RegistryStore.Write(HiveName, root => Node(root).Values.Remove(name ?? string.Empty));
        if (!removed && throwOnMissingValue)
        {
            throw new ArgumentException("No value exists with that name.", nameof(name));
        }
    }

    public string[] GetSubKeyNames() => Read(node => node.Keys.Keys.ToArray());

    public string[] GetValueNames() => Read(node => node.Values.Keys.ToArray());

    public object? GetValue(string? name) => GetValue(name, null, RegistryValueOptions.None);

    public object? GetValue(string? name, object? defaultValue) => GetValue(name, defaultValue, RegistryValueOptions.None);

    public object? GetValue(string? name, object? defaultValue, RegistryValueOptions options)
    {
        var entry = Read(node => node.Values.GetValueOrDefault(name ?? string.Empty));
        if (entry == null)
        {
            return defaultValue;
        }
        if (entry.Kind == RegistryValueKind.ExpandString && (options & RegistryValueOptions.DoNotExpandEnvironmentNames) == 0)
        {
            return Environment.ExpandEnvironmentVariables((string)entry.Data!);
        }
        // Arrays are handed out as copies, so a caller can't change the stored value in place.
        return entry.Data is Array array ? array.Clone() : entry.Data;
    }

    public RegistryValueKind GetValueKind(string? name) =>
        Read(node => node.Values.GetValueOrDefault(name ?? string.Empty)?.Kind)
        ?? throw new IOException("The specified registry value does not exist.");

    public void SetValue(string? name, object value) => SetValue(name, value, RegistryValueKind.Unknown);

    public void SetValue(string? name, object value, RegistryValueKind valueKind)
    {
        ArgumentNullException.ThrowIfNull(value);
        EnsureWritable();
        if (valueKind == RegistryValueKind.Unknown)
        {
            valueKind = value switch
            {
                int => RegistryValueKind.DWord,
                byte[] => RegistryValueKind.Binary,
                string[] => RegistryValueKind.MultiString,
                _ => RegistryValueKind.String,
            };
        }
        object data = valueKind switch
        {
            RegistryValueKind.String or RegistryValueKind.ExpandString => value.ToString()!,
            RegistryValueKind.DWord => Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture),
            RegistryValueKind.QWord => Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture),
            RegistryValueKind.MultiString => ((string[])value).ToArray(),
            _ => ((byte[])value).ToArray(),
        };
        RegistryStore.Write(HiveName, root => Node(root).Values[name ?? string.Empty] = new RegistryEntry { Kind = valueKind, Data = data });
    }

    /// <summary>
    /// Access control lists are Windows resource management: off Windows the framework's own
    /// registry and security classes refuse them too, and the file-backed keys keep none.
    /// </summary>
    public RegistrySecurity GetAccessControl() => GetAccessControl(AccessControlSections.Access | AccessControlSections.Owner | AccessControlSections.Group);

    public RegistrySecurity GetAccessControl(AccessControlSections includeSections) =>
        throw new PlatformNotSupportedException("Registry access control lists are not supported on this platform.");

    public void SetAccessControl(RegistrySecurity registrySecurity) =>
        throw new PlatformNotSupportedException("Registry access control lists are not supported on this platform.");

    /// <summary>Every change is already on disk.</summary>
    public void Flush()
    {
    }

    public void Close() => Dispose();

    public void Dispose()
    {
    }

    public override string ToString() => Name;

    private T Read<T>(Func<RegistryNode, T> action) => RegistryStore.Read(HiveName, root => action(Node(root)));

    private void DeleteChild(string subkey, bool throwOnMissingSubKey, Action<RegistryNode> check)
    {
        EnsureWritable();
        var path = Combine(subkey);
        if (path.Length == 0)
        {
            throw new ArgumentException("Cannot delete a registry hive's subtree.", nameof(subkey));
        }
        var found = RegistryStore.Write(HiveName, root =>
        {
            var parent = Find(root, path[..^1]);
            if (parent == null || !parent.Keys.TryGetValue(path[^1], out var node))
            {
                return false;
            }
            check(node);
            return parent.Keys.Remove(path[^1]);
        });
        if (!found && throwOnMissingSubKey)
        {
            throw new ArgumentException("Cannot delete a subkey tree because the subkey does not exist.", nameof(subkey));
        }
    }

    private RegistryNode Node(RegistryNode root) =>
        Find(root, _path) ?? throw new IOException("Illegal operation attempted on a registry key that has been marked for deletion.");

    private static RegistryNode? Find(RegistryNode root, IEnumerable<string> path)
    {
        var node = root;
        foreach (var part in path)
        {
            if (!node.Keys.TryGetValue(part, out node))
            {
                return null;
            }
        }
        return node;
    }

    private string[] Combine(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        return [.. _path, .. name.Split('\\', StringSplitOptions.RemoveEmptyEntries)];
    }

    private void EnsureWritable()
    {
        if (!_writable)
        {
            throw new UnauthorizedAccessException("Cannot write to the registry key.");
        }
    }
}
