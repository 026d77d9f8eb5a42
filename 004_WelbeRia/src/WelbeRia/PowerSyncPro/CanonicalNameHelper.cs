/*
 * Splits canonical names only on slashes not preceded by a backslash. It can return the text
 * before the last such slash as the parent path, or all the components.
 */
using System;
using System.Text.RegularExpressions;

namespace WelbeRia.PowerSyncPro;
public class CanonicalNameHelper
{
    private static readonly Regex CanonicalNameSplitRightRegex = new("(?<!\\\\)/", RegexOptions.Compiled | RegexOptions.RightToLeft);
    private static readonly Regex CanonicalNameSplitRegex = new("(?<!\\\\)/", RegexOptions.Compiled);
    private static readonly string[] RootFolderComponent = new[] { "" };

    public static string GetParentPath(string canonicalName)
    {
        // RightToLeft finds the last unescaped slash, so "corp.local/Users/A\/B" gives the parent
        // "corp.local/Users" and leaves the escaped slash inside the name.
        var index = CanonicalNameSplitRightRegex.Match(canonicalName).Index;
        return canonicalName.Substring(0, index);
    }

    public static string[] GetComponents(string canonicalName)
    {
        if (canonicalName == null)
        {
            return Array.Empty<string>();
        }

        // Splitting a lone "/" would give two empty strings, so the root is returned as one empty
        // component instead.
        if (canonicalName == "/")
        {
            return RootFolderComponent;
        }

        return CanonicalNameSplitRegex.Split(canonicalName);
    }
}
