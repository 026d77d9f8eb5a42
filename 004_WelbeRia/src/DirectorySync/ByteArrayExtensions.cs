/*
 * Converts a byte array to uppercase hexadecimal text, two digits per byte, and returns an empty
 * string for null.
 */
using System.Text;

namespace DirectorySync;

public static class ByteArrayExtensions
{
	public static string ToHexString(this byte[] bytes)
	{
		if (bytes == null)
		{
			return string.Empty;
		}
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < bytes.Length; i++)
		{
			stringBuilder.Append(bytes[i].ToString("X2"));
		}
		return stringBuilder.ToString();
	}
}
