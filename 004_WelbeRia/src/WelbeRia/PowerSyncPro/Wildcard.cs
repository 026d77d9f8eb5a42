using System.Text.RegularExpressions;

namespace WelbeRia.PowerSyncPro;

/// <summary>
/// A very simple class used to construct a new regular expression instance that
/// only matches a given wildcard pattern.
/// </summary>
public class Wildcard : Regex
{
    // =========================================================================
    /// <summary>
    /// Standard constructor.
    /// </summary>
    // -------------------------------------------------------------------------
    public Wildcard(string pattern)
        : base(WildcardToRegex(pattern))
    {
    }

    // =========================================================================
    /// <summary>
    /// This variation of the standard constructor consolidates CaseSensitive
    /// and CultureInvariant options into a single options action parameter.
    /// </summary>
    // -------------------------------------------------------------------------
    public Wildcard(string pattern, RegexOptions options)
        : base(WildcardToRegex(pattern), options)
    {
    }

    // =========================================================================
    /// <summary>
    /// Converts a wildcard pattern to a regular expression pattern.
    /// </summary>
    // -------------------------------------------------------------------------
    public static string WildcardToRegex(string pattern) => "^" + Escape(pattern).Replace("\\*", ".*") + "$";



    // =========================================================================
    /// <summary>
    /// To avoid confusion in Visual Studio when viewing an object graph with a
    ///  Wildcard instance in it, provide a more useful string representation of
    ///  this object.
    /// </summary>
    // -------------------------------------------------------------------------
    public override string ToString() => base.ToString();



}
