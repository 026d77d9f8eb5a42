/*
 * Adds and removes backslash escapes for characters that have a special meaning in a distinguished
 * name, and passes null through as null. EscapeCn also escapes each leading and trailing space as
 * "\ ", following the RFC 4514 rule on spaces.
 */
using System;
using System.Linq;

namespace WelbeRia.PowerSyncPro;
public static class CommonNameConstants
{
    // https://learn.microsoft.com/en-us/windows/win32/adsi/escape-characters-used-in-the-distinguished-name
    public static readonly string[] SpecialCharacters = new[] {"\\", ",", "#", "+", "<", ">", ";", "\"", "=" };

    public static string UnescapeCn(string cn)
    {
        if (cn == null)
        {
            return null;
        }

        // Backslash is first in the list, so an escaped backslash collapses before the other
        // characters are unescaped.
        foreach (string character in SpecialCharacters)
        {
            cn = cn.Replace("\\" + character, character);
        }
        return cn;
    }
    public static string EscapeCn(string cn)
    {
        if (cn == null)
        {
            return null;
        }

        // Backslash must be escaped first. Otherwise the backslashes added for later characters
        // would be doubled, turning "a,b" into "a\\,b" instead of "a\,b".
        foreach (string character in SpecialCharacters)
        {
            cn = cn.Replace(character, "\\" + character);
        }

        // https://datatracker.ietf.org/doc/html/rfc4514#section-3
        // Note: An exception to this rule is that a space character may be included as the last character of an AttributeValue.
        var leadingSpaces = 0;
        // Counts the run of spaces at the front of the name, then the next loop counts the run at
        // the end.
        for (; (cn.Length > leadingSpaces) && cn[leadingSpaces] == ' '; leadingSpaces++);
        var trailingSpaces = 0;
        for (; (0 <= (cn.Length - (trailingSpaces + 1))) && (cn[cn.Length - (trailingSpaces + 1)] == ' '); trailingSpaces++);
        if (leadingSpaces > 0)
        {
            // Each leading space becomes "\ ", so "  a" becomes "\ \ a".
            cn = string.Concat(Enumerable.Repeat("\\ ", leadingSpaces)) + cn.Substring(leadingSpaces);
        }
        if (trailingSpaces > 0)
        {
            // The trailing count is still valid here because the leading substitution leaves the
            // end of the string unchanged when the name has other characters.
            cn = cn.Substring(0, cn.Length - trailingSpaces) + string.Concat(Enumerable.Repeat("\\ ", trailingSpaces));
        }

        return cn;
    }
}
