using System;
using System.Text.RegularExpressions;

namespace WelbeRia.PowerSyncPro.Driver;

public static class ExtendedDnHelpers
{
    public static readonly Regex ContainerSplitRegex = new Regex(@",(?=(?:[^""]*""[^""]*"")*[^""]*$)", RegexOptions.Compiled);
    private static Regex RegexObjectGuid = new ("<GUID=(.*?)>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Splits on commas that are followed by an even number of double quotes, so commas inside a
    /// quoted value do not split.
    /// </summary>
    private static readonly Regex ExtendedDnSplitRegex = new Regex(@",(?=(?:[^""]*""[^""]*"")*[^""]*$)", RegexOptions.Compiled);
    
    public static string GetDistinguishedName(string extendedDn)
    {
        // Only extract the last part 
        var parts = SplitExtendedDn(extendedDn);
        // Split always returns at least one element, so an input with no unquoted comma comes back
        // whole, and an empty input gives an empty string.
        return parts[^1];
    }

    public static Guid? GetObjectGuid(string extendedDn)  //Microsoft ExtendedDn format contains the object guid
    {
        var match = RegexObjectGuid.Match(extendedDn);

        if (!match.Success) 
            return null;
        var groups = match.Groups;

        // We use 1 since 0 represents the whole match. Even if the regex has no
        // defined groups we still have a collection with count equal to one since
        // the zero index represents the entire match.
        if (groups.Count <= 1) 
            return null;
        // A GUID value that does not parse gives null rather than an exception.
        if (Guid.TryParse(groups[1].Value, out var result))
            return result;

        return null;
    }

    private static string[] SplitExtendedDn(string extendedDn)
    {
        return ExtendedDnSplitRegex.Split(extendedDn);
    }
}
