using System.Text.RegularExpressions;

namespace DirectorySync;

/// <summary>
/// A regular expression built from a wildcard pattern, where * matches any sequence of characters.
/// </summary>
public class WildcardRegex : Regex
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WildcardRegex" /> class.
    /// </summary>
    /// <param name="pattern">The wildcard pattern.</param>
    public WildcardRegex(string pattern) : base(ToAnchoredPattern(pattern))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WildcardRegex" /> class.
    /// </summary>
    /// <param name="pattern">The wildcard pattern.</param>
    /// <param name="options">The regular expression options.</param>
    public WildcardRegex(string pattern, RegexOptions options) : base(ToAnchoredPattern(pattern), options)
    {
    }

    /// <summary>
    /// Converts a wildcard pattern into an anchored regular expression pattern.
    /// </summary>
    /// <param name="pattern">The wildcard pattern.</param>
    /// <returns>The regular expression pattern.</returns>
    public static string ToAnchoredPattern(string pattern)
    {
        // Escape turns * into \*, which is then replaced by .*, so only * is a wildcard and ? or .
        // match literally. Anchors force a whole-string match: "admin*.log" becomes
        // "^admin.*\.log$".
        return $"^{Escape(pattern).Replace("\\*", ".*")}$";
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return base.ToString();
    }
}
