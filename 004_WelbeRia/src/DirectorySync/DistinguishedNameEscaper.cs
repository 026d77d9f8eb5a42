/*
 * Escapes and unescapes distinguished-name values by putting a backslash before each of nine
 * special characters. Escape also backslash-prefixes each leading and trailing space, while
 * Unescape reverses only the special characters.
 */
using System;
using System.Linq;

namespace DirectorySync;

public static class DistinguishedNameEscaper
{
	/// <summary>
	/// Backslash comes first so that Escape doubles existing backslashes before adding new ones,
	/// which keeps the added backslashes from being escaped again.
	/// </summary>
	public static readonly string[] SpecialChars = new string[9] { "\\", ",", "#", "+", "<", ">", ";", "\"", "=" };

	public static string Unescape(string value)
	{
		if (value == null)
		{
			return null;
		}
		string[] array = SpecialChars;
		foreach (string text in array)
		{
			value = value.Replace("\\" + text, text);
		}
		return value;
	}

	public static string Escape(string value)
	{
		if (value == null)
		{
			return null;
		}
		string[] array = SpecialChars;
		foreach (string text in array)
		{
			value = value.Replace(text, "\\" + text);
		}
		int leadingSpaces = 0;
		while (value.Length > leadingSpaces && value[leadingSpaces] == ' ')
		{
			leadingSpaces++;
		}
		int trailingSpaces = 0;
		while (0 <= value.Length - (trailingSpaces + 1) && value[value.Length - (trailingSpaces + 1)] == ' ')
		{
			trailingSpaces++;
		}
		if (leadingSpaces > 0)
		{
			// Example: "  a" counts two leading spaces and becomes "\ \ a".
			value = string.Join("", Enumerable.Repeat("\\ ", leadingSpaces)) + value.Substring(leadingSpaces);
		}
		if (trailingSpaces > 0)
		{
			value = value.Substring(0, value.Length - trailingSpaces) + string.Join("", Enumerable.Repeat("\\ ", trailingSpaces));
		}
		return value;
	}
}
