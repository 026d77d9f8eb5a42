/*
 * Splits slash-separated paths only at slashes not preceded by a backslash, so escaped slashes
 * stay inside a segment.
 */
using System;
using System.Text.RegularExpressions;

namespace DirectorySync;

public class PathSplitter
{
	private static readonly Regex LastSeparatorRegex = new Regex("(?<!\\\\)/", RegexOptions.Compiled | RegexOptions.RightToLeft);

	private static readonly Regex SeparatorRegex = new Regex("(?<!\\\\)/", RegexOptions.Compiled);

	private static readonly string[] RootParts = new string[1] { "" };

	public static string GetParentPath(string path)
	{
		// With no unescaped slash, Match fails with Index 0, giving an empty parent; "a/b/c" gives
		// "a/b".
		int index = LastSeparatorRegex.Match(path).Index;
		return path.Substring(0, index);
	}

	public static string[] SplitPath(string path)
	{
		if (path == null)
		{
			return Array.Empty<string>();
		}
		if (path == "/")
		{
			// Root yields one empty segment, where Split would return two.
			return RootParts;
		}
		return SeparatorRegex.Split(path);
	}
}
