/*
 * Extracts the trailing segment from a semicolon-delimited name and reads a GUID out of a
 * "<GUID=...>" tag, treating backslash-escaped separators as literal text.
 */
using System;
using System.Text.RegularExpressions;

namespace DirectorySync;

public static class DelimitedTextParser
{
    public static readonly Regex CommaSplitter = new Regex(@"(?<!\\),", RegexOptions.Compiled);

	private static Regex GuidParser = new Regex(@"<GUID=(.*?)>", RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    private static readonly Regex KeyValueSeparatorRegex = new Regex(@"(?<!\\);", RegexOptions.Compiled);

    
    public static string GetLastSegment(string name)
	{
		string[] nameParts = SplitName(name);
		// With no unescaped separator, Split returns the whole name as its only element; "a;b\;c"
		// yields "b\;c", with the backslash kept.
		return nameParts[^1];
	}

	public static Guid? ParseGuidTag(string name)
	{
		var match = GuidParser.Match(name);
		if (match.Success)
		{
			if (match.Groups.Count > 1)
			{
				// The lazy group stops at the first ">", and text that is not a GUID yields null.
				if (Guid.TryParse(match.Groups[1].Value, out Guid guid))
				{
					return guid;
				}
			}
		}
		return null;
	}

    private static string[] SplitName(string name)
    {
        return KeyValueSeparatorRegex.Split(name);
    }
}
