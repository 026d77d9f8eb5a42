using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace DirectorySync;

/// <summary>
/// String extension methods.
/// </summary>
public static partial class StringExtensions
{
    /// <summary>
    /// Try decoding the string as a base64 string
    /// </summary>
    /// <param name="str">
    /// the string to decode (if base64 encoded)
    /// </param>
    /// <param name="result">the decoded string</param>
    /// <returns>True, if decoded, false otherwise</returns>
    public static bool TryDecodeBase64(this string str, [NotNullWhen(true)] out byte[]? result)
    {
        // result starts as null so every false return leaves it null, as NotNullWhen(true)
        // promises.
        result = null;

        // Any exception counts as "not base64": malformed text throws FormatException and a null
        // string throws ArgumentNullException, both ending in false.
        try
        {
            result = Convert.FromBase64String(str);

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Gets the corresponding <see cref="T:WelbeRia.PowerSyncPro.Driver.Data.ObjectType"></see> for the specified value
    /// </summary>
    /// <param name="value">The name of the object type.</param>
    /// <returns>The <see cref="T:WelbeRia.PowerSyncPro.Driver.Data.ObjectType"></see></returns>
    public static ObjectType ToObjectType(this string value)
    {
        // Casting to ObjectType? lets FirstOrDefault yield null when no field name matches.
        // GetValueOrDefault then gives default(ObjectType), so an unknown name never throws. Names
        // compare ignoring case.
        return Enum.GetValues(typeof(ObjectType))
            .Cast<ObjectType?>()
            .FirstOrDefault(objectType => EnumExtensions.GetFieldName(objectType!.Value).Equals(value, StringComparison.OrdinalIgnoreCase))
            .GetValueOrDefault();
    }

    /// <summary>
    /// Returns the zero-based position of the first occurrence of the specified character (unicode) within the string instance
    /// that is not directly preceded by the specified prefix character.
    /// 
    /// If no such occurrence exists, -1 is returned.
    /// </summary>
    /// <param name="src">The source string.</param>
    /// <param name="character">The character to look for.</param>
    /// <param name="prefix">The prefix character that escapes an occurrence.</param>
    /// <returns>
    /// The zero-based position of the specified character, if that character occurs unescaped in this string; otherwise, -1.
    /// </returns>
    public static int IndexOfUnescaped(this string src, char character, char prefix)
    {
        var pos = 0;
        while (true)
        {
            pos = src.IndexOf(character, pos);
            // pos <= 0 covers both not found (-1) and a hit at index 0, which has nothing before
            // it to escape it. Example: in "a\,b,c" with ',' and '\', the comma at 2 is skipped
            // and 4 is returned.
            if (pos <= 0 || src[pos - 1] != prefix)
            {
                return pos;
            }

            // Resume just past the escaped hit. If that hit was the last character there is
            // nothing left to search.
            ++pos;

            if (pos < src.Length)
            {
                continue;
            }

            return -1;
        }
    }

    /// <summary>
    /// Creates a path string from an LDAP distinguished name.
    /// </summary>
    /// <remarks>
    /// Converts a distinguished name like CN=Admin,OU=Users,DC=corp,DC=example 
    /// to a string like corp.example/Users/Admin
    /// </remarks>
    /// <param name="tmpDn">
    /// the LDAP distinguished name
    /// </param>
    /// <returns>A path string.</returns>
    public static string DistinguishedNameToDomain(this string tmpDn)
    {
        // domain path
        var domainParts = Regex.Matches(tmpDn, @"DC=([^,]+)", RegexOptions.IgnoreCase).Cast<Match>().Select(match => match.Groups[1].Value).ToArray();
        // DC values keep their DN order, so DC=corp,DC=example gives corp.example.
        var domainPath = string.Join(".", domainParts);

        // the rest of the path
        var parts = Regex.Matches(tmpDn, @"(CN|OU)=([^,]+)").Cast<Match>().Select(match => match.Groups[2].Value).Reverse().ToArray();
        // CN and OU values are reversed because a DN lists the leaf first while the path runs from
        // the root, e.g. Admin, Users becomes Users/Admin.
        var path = string.Join("/", parts);

        // With no CN or OU components the result still ends in a slash, e.g. corp.example/.
        return $"{domainPath}/{path}";
    }

    /// <summary>
    /// Converts the first character of the string to lowercase.
    /// </summary>
    /// <param name="input">
    /// The input.
    /// </param>
    /// <returns>
    /// Name of the string converted to CamelCase.
    /// </returns>
    public static string ToCamelCase(this string input)
    {
        // Only the first character changes, so "ADName" becomes "aDName". Null and empty input are
        // returned as they are.
        if (!string.IsNullOrEmpty(input) && char.IsUpper(input[0]))
        {
            return input.Length == 1
                ? char.ToLower(input[0]).ToString()
                : $"{char.ToLower(input[0])}{input[1..]}";
        }

        return input;
    }

    /// <summary>
    /// Gets the domain name from an LDAP distinguished name.
    /// </summary>
    /// <example>
    /// Converts CN=User,OU=Users,DC=corp,DC=example to corp.example 
    /// </example>
    /// <param name="tmpDn">
    /// the LDAP distinguished name
    /// </param>
    /// <returns>
    /// The domain name, or an empty string if the distinguished name holds no domain components
    /// </returns>
    public static string ExtractDomainParts(this string tmpDn)
    {
        // Not found (-1) gives an empty string. The substring keeps the leading comma, so
        // splitting ",DC=corp,DC=example" yields "", "corp", "example"; the filter drops the empty
        // entry, giving corp.example.
        var domainStartsAt = tmpDn.IndexOf(",DC=", StringComparison.InvariantCultureIgnoreCase);
        return domainStartsAt > 0 ? string.Join(".", tmpDn.Substring(domainStartsAt, tmpDn.Length - domainStartsAt).Split(",DC=").Where(s => !string.IsNullOrWhiteSpace(s))) : string.Empty;
    }

    /// <summary>
    /// Determines whether the specified string is an account name with a domain prefix (DOMAIN\name).
    /// </summary>
    /// <param name="str">
    /// The account name.
    /// </param>
    /// <returns>
    /// true if the specified string has a domain prefix followed by a name; otherwise, false.
    /// </returns>
    public static bool HasDomainPrefix(this string? str)
    {
        if (str == null)
        {
            return false;
        }

        var slashIndex = str.IndexOf('\\');
        // Rejects both a missing backslash (-1) and one at index 0, which would leave the domain
        // part empty.
        if (slashIndex <= 0)
        {
            return false;
        }

        // At least one character must follow the backslash, so "CORP\" is false.
        return str.Length > slashIndex + 1;
    }

    /// <summary>
    /// Determines whether the specified string is an account name without a domain prefix.
    /// </summary>
    /// <param name="str">
    /// The account name.
    /// </param>
    /// <returns>
    /// true if the specified string is not empty and contains no backslash; otherwise, false.
    /// </returns>
    public static bool IsPlainAccountName(this string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return false;
        }

        var slashIndex = str.IndexOf('\\');
        return slashIndex == -1;
    }

    /// <summary>
    /// Tries to parse a <see cref="T:System.Guid"></see> from the specified string.
    /// </summary>
    /// <param name="str">
    /// The string.
    /// </param>
    /// <returns>
    /// A <see cref="T:System.Guid"></see>
    /// </returns>
    public static Guid? ParseNullableGuid(this string str)
    {
        // Malformed input gives null rather than throwing.
        return Guid.TryParse(str, out var guid) ? guid : null;
    }

    /// <summary>
    /// Tries to parse an int from the specified string.
    /// </summary>
    /// <param name="str">
    /// The string.
    /// </param>
    /// <returns>
    /// A nullable int
    /// </returns>
    public static int? ParseNullableInt(this string str)
    {
        // Malformed or out-of-range input, such as "2147483648", gives null rather than throwing.
        return int.TryParse(str, out var number) ? number : null;
    }

    /// <summary>
    /// Determines whether the string instance is null or empty.
    /// </summary>
    /// <param name="s">
    /// The input.
    /// </param>
    /// <returns>
    /// true if input parameter is null or an empty string (""); otherwise, false.
    /// </returns>
    public static bool IsNullOrEmpty([NotNullWhen(false)] this string? s)
    {
        return string.IsNullOrEmpty(s);
    }

    /// <summary>
    /// Indicates whether a specified string is null, empty, or consists only of white-space characters.
    /// </summary>
    /// <param name="s">
    /// The input.
    /// </param>
    /// <returns>
    /// true if the value parameter is null or System.String.Empty, or if value consists exclusively of white-space characters.
    /// </returns>
    public static bool IsNullOrWhiteSpace([NotNullWhen(false)] this string? s)
    {
        return string.IsNullOrWhiteSpace(s);
    }

    /// <summary>
    /// Gets the MD5 hash of a string.
    /// </summary>
    /// <param name="str">
    /// The string to hash.
    /// </param>
    /// <returns>
    /// A hex string of the MD5 hash.
    /// </returns>
    public static string ComputeMd5Hex(this string str)
    {
        using var md5 = MD5.Create();
        // The hash covers the UTF-8 bytes; ToHexString turns the 16-byte digest into 32 uppercase
        // hex characters.
        var inputBytes = System.Text.Encoding.UTF8.GetBytes(str);
        var hash = md5.ComputeHash(inputBytes);
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Converts a wildcard string into a pattern for an SQL LIKE expression.
    /// </summary>
    /// <param name="name">
    /// The name.
    /// </param>
    /// <returns>
    /// The string with literal percent signs escaped and asterisks replaced by percent signs.
    /// </returns>
    public static string ToSqlLikePattern(this string name)
    {
        // Order matters: escaping % first keeps the % produced from * from being bracketed. "50%*"
        // becomes "50[%]%".
        return name.Replace("%", "[%]").Replace("*", "%");
    }

    /// <summary>
    /// Determines whether [is equal ignore case] [the specified source].
    /// Use this in favor of String.Equals for simplicity sake.
    /// </summary>
    /// <param name="src">
    /// The source.
    /// </param>
    /// <param name="compareStr">
    /// The comparision.
    /// </param>
    /// <returns>
    /// true if [is equal ignore case] [the specified source]; otherwise, false.
    /// </returns>
    public static bool EqualsIgnoreCase(this string src, string compareStr)
    {
        // Ordinal comparison, so culture has no effect; a null source throws.
        return src.Equals(compareStr, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Converts a string SID like S-1-5-21-... to the hex string of its binary form.
    /// </summary>
    /// <param name="sidString">
    /// The sid string.
    /// </param>
    /// <returns>
    /// A hex string of the binary SID, an empty string if the input is not a SID string,
    /// or null if the revision or the identifier authority is invalid.
    /// </returns>
    public static string? SidStringToBase64(this string sidString)
    {
        // The prefix check is case-sensitive, so "s-1-5" gives an empty string.
        if (string.IsNullOrWhiteSpace(sidString) || !sidString.StartsWith("S-"))
        {
            return string.Empty;
        }

        var parts = sidString.Split('-');
        // Needs at least S, revision and authority; "S-1" gives an empty string.
        if (parts.Length < 3)
        {
            return string.Empty;
        }

        if (!int.TryParse(parts[1], out var revision))
        {
            return null;
        }

        // The identifier authority is a 48-bit value, so 0xFFFFFFFFFFFF is the largest accepted.
        if (!long.TryParse(parts[2], out var authority) || authority < 0 || authority > 0xFFFFFFFFFFFF)
        {
            return null;
        }

        // A non-numeric or negative subauthority throws ArgumentException instead of returning
        // null.
        var subAuthorities = parts.Skip(3).Select(s =>
        {
            if (!uint.TryParse(s, out var result))
            {
                throw new ArgumentException("Invalid subauthority in SID format.", nameof(sidString));
            }

            return result;
        }).ToArray();

        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        // Layout: revision byte, subauthority count byte, 6-byte big-endian authority, then each
        // subauthority as 4 little-endian bytes. S-1-5-32-544 gives 01 02 00 00 00 00 00 05 20 00
        // 00 00 20 02 00 00.
        writer.Write((byte)revision);
        writer.Write((byte)subAuthorities.Length);
        var bytes = BitConverter.GetBytes(authority);
        if (BitConverter.IsLittleEndian)
        {
            // In big-endian order the low 48 bits are the last six of the eight bytes, which are
            // the ones written next.
            Array.Reverse(bytes);
        }

        writer.Write(bytes, bytes.Length - 6, 6);
        foreach (var subAuthority in subAuthorities)
        {
            writer.Write(subAuthority);
        }

        return ByteArrayExtensions.ToHexString(stream.ToArray());
    }

    /// <summary>
    /// Formats a string with named placeholders using the specified replacements.
    /// </summary>
    /// <param name="src">
    /// The string containing named placeholders.
    /// </param>
    /// <param name="format">
    /// The format.
    /// </param>
    /// <param name="replacements">
    /// The replacements.
    /// </param>
    /// <returns>
    /// A new string with the named placeholders replaced with their specified values.
    /// </returns>
    public static string ReplaceTokens(this string src, string format, string replacements)
    {
        // A null pattern or template leaves the source unchanged.
        if (format == null || replacements == null)
        {
            return src;
        }

        // An invalid pattern or any other failure returns the source unchanged.
        try
        {
            var groupNameValueDictionary = Regex.Match(src, format).Groups.Cast<Group>().ToDictionary(group => group.Name, group => group.Value);
            // Tokens that name no group stay as written.
            return SearchExpression().Replace(replacements, match => groupNameValueDictionary.GetValueOrDefault(match.Groups[1].Value, match.Value));
        }
        catch (Exception)
        {
            // ignored
            return src;
        }
    }

    /// <summary>
    /// Formats a string with named placeholders using the specified replacements.
    /// </summary>
    /// <param name="src">
    /// The string containing named placeholders.
    /// </param>
    /// <param name="format">
    /// The format.
    /// </param>
    /// <param name="replacements">
    /// The replacements.
    /// </param>
    /// <returns>
    /// A new string with the named placeholders replaced with their specified values.
    /// </returns>
    public static string ReplaceTokens(this string src, Regex format, string replacements)
    {
        if (format == null || replacements == null)
        {
            return src;
        }

        // Unlike the string overload, exceptions from matching reach the caller.
        var groupNameValueDictionary = format.Match(src).Groups.Cast<Group>().ToDictionary(group => group.Name, group => group.Value);
        return SearchExpression().Replace(replacements, match => groupNameValueDictionary.GetValueOrDefault(match.Groups[1].Value, match.Value));
    }

    /// <summary>
    /// Both alternatives capture into "var", which is group 1 because the pattern has no unnamed
    /// groups; callers read it as Groups[1]. Matches $2 and ${user}.
    /// </summary>
    [GeneratedRegex(@"\$(?:(?<var>\d+)|{(?<var>\w+)})")]
    private static partial Regex SearchExpression();
}
