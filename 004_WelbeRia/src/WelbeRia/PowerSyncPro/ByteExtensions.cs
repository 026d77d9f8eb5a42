/*
 * Turns a byte array into uppercase hexadecimal, two characters per byte, so { 0x0A, 0xFF }
 * becomes "0AFF", and turns null into an empty string.
 */
#nullable enable
using System.Linq;
using System.Text;

namespace WelbeRia.PowerSyncPro;
public static class ByteExtensions
{
    public static string ToOctetString(this byte[] bytes)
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
