namespace Migration;

/// <summary>
/// The agent's data folder as the user-session side reads it: the service keeps its files (Runbooks.json,
/// the notification files) in &lt;common application data&gt;/WelbeRia/&lt;agent display name&gt; (010 AgentStorage).
/// </summary>
public class RunbookFileStore(AgentType agentType)
{
    public static string RootDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WelbeRia");

    public string GetFullPath(string name) => Path.Combine(RootDirectory, EnumDisplay.ToDisplayName(agentType), name);

    public bool DoesContainsSettingFile(string name) => File.Exists(GetFullPath(name));

    public string ReadAllText(string name) => File.ReadAllText(GetFullPath(name));

    // Writes the lines a helper verb answers with ("/file:<name>"), which the service reads back.
    public void WriteAllLines(string name, IEnumerable<string> lines) => File.WriteAllLines(GetFullPath(name), lines);
}
