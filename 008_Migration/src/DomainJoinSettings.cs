/*
 * Loads domain-join settings from a JSON file and records which file they came from. A null path,
 * or any read or parse failure, yields an empty settings object instead of throwing.
 */
namespace Migration;
using System.Text.Json.Serialization;
using System.Text.Json;
public class DomainJoinSettings
{
    public string InitialUsername { get; set; }
    public string TargetDomainName { get; set; }
    public string TargetNetBiosName { get; set; }
    private string filePath;
    public string FilePath { get => filePath; set => filePath = value; }

    public static DomainJoinSettings LoadFromFile(string path)
    {
        if (path == null) return new DomainJoinSettings();
        try
        {
            string json = File.ReadAllText(path);
            var settings = JsonSerializer.Deserialize<DomainJoinSettings>(json, JsonOptionsHolder.JsonOptions);
            // If the file holds the JSON literal null, Deserialize returns null and this line
            // throws, so the catch returns empty settings instead.
            settings.FilePath = path;
            return settings;
        }
        catch (Exception)
        {
            return new DomainJoinSettings();
        }
    }
}
