/*
 * Collects independent string helpers. They parse into bytes, GUIDs and ints, reporting failure
 * instead of throwing. They convert distinguished names to domain and canonical forms, check
 * account-name shapes, hash text and rewrite SQL wildcards. Others turn SID text into an octet
 * string and substitute regex captures into a template. The two ApplyRegexFindAndReplace overloads
 * share the generated CaptureGroupRegex.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro;

public static partial class StringExtensions
{
    /// <summary>
    /// Any failure, including null or malformed input, returns false and leaves value null.
    /// </summary>
    public static bool TryConvertFromBase64(this string @string, [NotNullWhen(true)] out byte[] value)
    {
        value = null;

        try
        {
            value = Convert.FromBase64String(@string);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    /// <summary>
    /// Compares the name with each ObjectType's display name, ignoring case. The cast to nullable
    /// lets FirstOrDefault yield null, which ?? turns into the enum default when nothing matches.
    /// </summary>
    public static ObjectType ReturnObjectType(this string name) => Enum.GetValues(typeof(ObjectType)).Cast<ObjectType?>().FirstOrDefault(x =>
        EnumExtensions.GetDisplayName(x.Value).Equals(name, StringComparison.OrdinalIgnoreCase)) ?? default;
    /// <summary>
    /// Returns the first index of value not directly preceded by valueNotInFront. For "a\,b,c" with
    /// ',' and '\\', index 2 is skipped and 4 is returned.
    /// </summary>
    public static int IndexOfWithoutStartingWith(this string @string, char value, char valueNotInFront)
    {
        var currentPosition = 0;

        while (currentPosition < @string.Length)
        {
            currentPosition = @string.IndexOf(value, currentPosition);
            // A match at index 0 is returned at once since nothing precedes it, and IndexOf's -1
            // for no further match is returned through the same test.
            if (currentPosition <= 0 || @string.ElementAt(currentPosition - 1) != valueNotInFront)
                return currentPosition;

            currentPosition++;
        }

        return -1;
    }

    /// <summary>
    /// Joins the DC values with dots, then the CN and OU values in reverse order with slashes:
    /// CN=Bob,OU=Staff,DC=corp,DC=local gives corp.local/Staff/Bob. Only the DC match ignores case.
    /// </summary>
    public static string ConvertDnToCanonical(this string distinguishedName)
    {
        // Extract domain components (DC=example,DC=com -> example.com)
        var domainComponents = Regex.Matches(distinguishedName, @"DC=([^,]+)", RegexOptions.IgnoreCase)
            .Cast<Match>()
            .Select(m => m.Groups[1].Value)
            .ToArray();

        var domain = string.Join(".", domainComponents);

        // Extract OUs and CNs (OU=Test2, OU=Test1 -> Test1/Test2)
        var path = Regex.Matches(distinguishedName, @"(CN|OU)=([^,]+)")
            .Cast<Match>()
            .Select(m => m.Groups[2].Value)
            .Reverse()
            .ToArray();

        var canonicalPath = string.Join("/", path);

        // Combine domain and canonical path
        return $"{domain}/{canonicalPath}";
    }

    /// <summary>
    /// Lowercases only a leading uppercase character; null, empty or already lowercase input is
    /// returned as is.
    /// </summary>
    public static string FirstCharToLowerCase(this string str)
    {
        if (!string.IsNullOrEmpty(str) && char.IsUpper(str[0]))
            return str.Length == 1
                ? char.ToLower(str[0]).ToString()
                : char.ToLower(str[0]) + str[1..];

        return str;
    }

    /// <summary>
    /// Takes everything from the first ",DC=" on and joins the DC values with dots, so
    /// CN=Bob,DC=corp,DC=local gives corp.local. With no ",DC=" after the first character, the
    /// result is empty.
    /// </summary>
    public static string ParseDomainFromDN(this string @string)
    {
        var indexOfDC = @string.IndexOf(",DC=", StringComparison.InvariantCultureIgnoreCase);

        if (indexOfDC > 0)
        {
            var substring = @string.Substring(indexOfDC, @string.Length - indexOfDC);
            return string.Join(".", substring.Split(",DC=", StringSplitOptions.None).Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        return string.Empty;
    }

    /// <summary>
    /// True only when the first backslash is at position 1 or later and at least one character
    /// follows it, as in CORP\bob.
    /// </summary>
    public static bool IsSamAccountName(this string rawUpnOrSamAccountName)
    {
        if (rawUpnOrSamAccountName == null)
            return false;

        var delimiter = rawUpnOrSamAccountName.IndexOf('\\');
        if (delimiter <= 0)
            return false;

        return rawUpnOrSamAccountName.Length > delimiter + 1;
    }

    /// <summary>
    /// Any non-empty string without a backslash qualifies; no @ is required.
    /// </summary>
    public static bool IsUpnAccountName(this string rawUpnOrSamAccountName)
    {
        if (string.IsNullOrEmpty(rawUpnOrSamAccountName))
            return false;

        return rawUpnOrSamAccountName.IndexOf('\\') == -1;
    }

    public static Guid? AsGuid(this string @string)
    {
        if (Guid.TryParse(@string, out var guid))
            return guid;

        return null;
    }

    public static int? AsInt(this string @string)
    {
        if (int.TryParse(@string, out var integer))
            return integer;

        return null;
    }

    public static bool IsNullOrEmpty([NotNullWhen(false)] this string str) => string.IsNullOrEmpty(str);

    public static bool IsNullOrWhiteSpace([NotNullWhen(false)] this string str) => string.IsNullOrWhiteSpace(str);

    /// <summary>
    /// Hashes the UTF-8 bytes with MD5 and returns 32 uppercase hex characters, as
    /// Convert.ToHexString emits.
    /// </summary>
    public static string ToUpperCaseMD5Hash(this string input)
    {
        using var md5 = MD5.Create();
        var data = ASCIIEncoding.UTF8.GetBytes(input);
        var hash = md5.ComputeHash(data);
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Literal % is bracketed first, so the later * to % rewrite produces the only wildcard: "50%*"
    /// becomes "50[%]%".
    /// </summary>
    public static string ToSqlWildcard(this string input) => input.Replace("%", "[%]").Replace("*", "%");

    public static bool EqualsCaseInsensitive(this string input, string compareTo) =>
        input.Equals(compareTo, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Writes the binary SID layout: a revision byte and a sub-authority count byte. Next come the
    /// identifier authority as six big-endian bytes, then each sub-authority as a little-endian
    /// uint32, as BinaryWriter writes it. The bytes are passed to ToOctetString.
    /// </summary>
    public static string SidStringToOctetString(this string sidString)
    {
        if (string.IsNullOrWhiteSpace(sidString))
            return string.Empty;

        if (!sidString.StartsWith("S-"))
            return string.Empty;

        var splitString = sidString.Split('-');
        if (splitString.Length < 3)
            return string.Empty;

        // Unlike the checks above, a bad revision or authority yields null rather than an empty
        // string, and a non-numeric sub-authority throws ArgumentException.
        if (!int.TryParse(splitString[1], out var revision))
            return null;

        if (!long.TryParse(splitString[2], out var identifierAuthority) || identifierAuthority < 0 || identifierAuthority > 0xFFFFFFFFFFFF)
            return null;

        var subAuthorities = splitString.Skip(3)
            .Select(part => uint.TryParse(part, out var subAuthority)
                ? subAuthority
                : throw new ArgumentException("Invalid subauthority in SID format.", nameof(sidString)))
            .ToArray();

        using var ms = new MemoryStream();
        using var writer = new BinaryWriter(ms);
        writer.Write((byte)revision);
        writer.Write((byte)subAuthorities.Length);

        // On little-endian hosts the eight bytes are reversed to big-endian, so the last six hold
        // the low 48 bits; authority 5 writes 00 00 00 00 00 05.
        var authorityBytes = BitConverter.GetBytes(identifierAuthority);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(authorityBytes);

        writer.Write(authorityBytes, authorityBytes.Length - 6, 6);

        foreach (var subAuthority in subAuthorities)
            writer.Write(subAuthority);

        return ms.ToArray().ToOctetString();
    }

    /// <summary>
    /// Runs findString once against input and collects each group by name, with numbered groups
    /// named "0", "1" and so on. It then replaces $n or ${name} tokens in replacementString; tokens
    /// for unknown groups stay as written. Input bob.smith, find (\w+)\.(\w+) and replacement "$2,
    /// $1" give "smith, bob". Without a match each group is empty, so its tokens become empty. An
    /// invalid pattern returns input unchanged.
    /// </summary>
    public static string ApplyRegexFindAndReplace(this string input, string findString, string replacementString)
    {
        if (findString == null || replacementString == null)
            return input;

        try
        {
            var findStringMatch =  Regex.Match(input, findString);
            var captureGroups = findStringMatch.Groups.Cast<Group>().ToDictionary(g => g.Name, g => g.Value);

            return CaptureGroupRegex().Replace(replacementString, m =>
                captureGroups.TryGetValue(m.Groups[1].Value, out var val) ? val : m.Value);
        }
        catch (Exception)
        {
            return input; // if regex is invalid no change
        }
    }

    /// <summary>
    /// Same substitution with a prebuilt Regex, but with no catch, so exceptions from matching
    /// propagate to the caller.
    /// </summary>
    public static string ApplyRegexFindAndReplace(this string input, Regex findRegex, string replacementString)
    {
        if (findRegex == null || replacementString == null)
            return input;

        var findStringMatch = findRegex.Match(input);
        var captureGroups = findStringMatch.Groups.Cast<Group>().ToDictionary(g => g.Name, g => g.Value);

        return CaptureGroupRegex().Replace(replacementString, m =>
            captureGroups.TryGetValue(m.Groups[1].Value, out var val) ? val : m.Value);
    }


    /// <summary>
    /// Matches $ followed by digits, or by a word in braces, capturing either into the single group
    /// named var, which is group 1.
    /// </summary>
    [GeneratedRegex(@"\$(?:(?<var>\d+)|{(?<var>\w+)})")]
    private static partial Regex CaptureGroupRegex();
}
