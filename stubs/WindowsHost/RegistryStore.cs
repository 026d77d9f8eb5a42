// Stand-in for the Windows registry's storage: each hive is one JSON file
// (HKEY_LOCAL_MACHINE.json, HKEY_CURRENT_USER.json, ...) in the folder named by the environment
// variable WINDOWSHOST_REGISTRY_DIR, by default WindowsHost/Registry under the user's local
// application data. Key and value names compare without case, as in the registry. Each change is
// written through at once; a file changed by another process is read again on the next access.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Microsoft.Win32;

internal sealed class RegistryNode
{
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public Dictionary<string, RegistryEntry> Values { get; } = new(StringComparer.OrdinalIgnoreCase);

    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public Dictionary<string, RegistryNode> Keys { get; } = new(StringComparer.OrdinalIgnoreCase);
}

internal sealed class RegistryEntry
{
    public RegistryValueKind Kind { get; set; }
    public object? Data { get; set; }
}

internal static class RegistryStore
{
    public const string FolderVariable = "WINDOWSHOST_REGISTRY_DIR";

    private static readonly object Gate = new();
    private static readonly Dictionary<string, (DateTime Stamp, RegistryNode Root)> Hives = new();
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public static string Folder =>
        Environment.GetEnvironmentVariable(FolderVariable) is { Length: > 0 } folder
            ? folder
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WindowsHost", "Registry");

    public static T Read<T>(string hive, Func<RegistryNode, T> action)
    {
        lock (Gate)
        {
            return action(Load(hive, out _));
        }
    }

    public static T Write<T>(string hive, Func<RegistryNode, T> action)
    {
        lock (Gate)
        {
            var root = Load(hive, out var file);
            var result = action(root);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            var temp = file + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(root, Options));
            File.Move(temp, file, true);
            Hives[file] = (File.GetLastWriteTimeUtc(file), root);
            return result;
        }
    }

    private static RegistryNode Load(string hive, out string file)
    {
        file = Path.GetFullPath(Path.Combine(Folder, hive + ".json"));
        var stamp = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
        if (Hives.TryGetValue(file, out var cached) && cached.Stamp == stamp)
        {
            return cached.Root;
        }

        var root = stamp == DateTime.MinValue
            ? new RegistryNode()
            : JsonSerializer.Deserialize<RegistryNode>(File.ReadAllText(file), Options) ?? new RegistryNode();
        Restore(root);
        Hives[file] = (stamp, root);
        return root;
    }

    /// <summary>
    /// JSON gives back plain elements; the value kind says which .NET type each one was.
    /// </summary>
    private static void Restore(RegistryNode node)
    {
        foreach (var entry in node.Values.Values)
        {
            if (entry.Data is JsonElement element)
            {
                entry.Data = entry.Kind switch
                {
                    RegistryValueKind.DWord => element.GetInt32(),
                    RegistryValueKind.QWord => element.GetInt64(),
                    RegistryValueKind.String or RegistryValueKind.ExpandString => element.GetString(),
                    RegistryValueKind.MultiString => element.Deserialize<string[]>(),
                    _ => element.GetBytesFromBase64(),
                };
            }
        }

        foreach (var child in node.Keys.Values)
        {
            Restore(child);
        }
    }
}
