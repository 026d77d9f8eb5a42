/*
 * Decides, per DirectoryType, whether a prompt is shown and whether that option is the default.
 */
namespace DirectorySync;

public static class PromptChoiceExtensions
{
    public static bool ResolvePromptVisibility(this DirectoryType container, bool isOfficialAgent, bool isDebugModuleLoaded)
    {
        // None and unlisted values always show. ActiveDirectory shows only with the debug module
        // on an unofficial agent, and EntraId only on an official agent without it.
        return container switch
        {
            DirectoryType.None => true,
            DirectoryType.ActiveDirectory => isDebugModuleLoaded && !isOfficialAgent,
            DirectoryType.EntraId => isOfficialAgent && !isDebugModuleLoaded,
            _ => true
        };
    }

    public static bool IsDefaultChoice(this DirectoryType container)
    {
        // Only EntraId is the default choice.
        if (container == DirectoryType.EntraId) return true;

        return false;
    }
}
