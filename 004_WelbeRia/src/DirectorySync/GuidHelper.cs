/*
 * Turns a hex string into bytes and then into a Guid, and returns Guid.Empty instead of throwing
 * on bad input.
 */
using System.Globalization;

namespace DirectorySync;

public static class GuidHelper
{
    public static Guid ParseGuidOrEmpty(string value)
    {
        try
        {
            // The Guid constructor needs exactly 16 bytes, so only 32 hex digits succeed. For
            // example, 30 digits give 15 bytes and yield Empty. A null input also ends here.
            return new Guid(HexToBytes(value));
        }
        catch (Exception ex)
        {
            return Guid.Empty;
        }
    }
    public static byte[] HexToBytes(string input)
    {
        if (input.Length % 2 != 0)
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                "The binary key cannot have an odd number of digits: {0}", input));
        var result = new byte[input.Length / 2];
        for (var i = 0; i < result.Length; i++)
        {
            // Each character pair becomes one byte, so "0A" gives 10. A non-hex pair makes
            // byte.Parse throw.
            var hex = input.Substring(i * 2, 2);
            result[i] = byte.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
        return result;
    }
}
