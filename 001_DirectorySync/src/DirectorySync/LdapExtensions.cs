/*
 * Static helpers for LDAP work: building port suffixes, converting between bytes and hex text, and
 * reading the first non-null value of a SearchResult property, each with its own fallback.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Text;

#nullable disable
namespace DirectorySync
{
    public static class LdapExtensions
    {
        /// <summary>
        /// 0 gives an empty suffix so the default port applies, and 389 gives ":389".
        /// </summary>
        public static string ToPortSuffix(this int port) => port == 0 ? string.Empty : ":" + port.ToString();

        public static string ToEscapedHexString(Guid guid)
        {
            // Guid.ToByteArray stores the first three fields little-endian, so the bytes follow
            // the GUID's binary layout, not its printed digit order.
            byte[] byteArray = guid.ToByteArray();
            StringBuilder stringBuilder = new StringBuilder();
            for (int index = 0; index < byteArray.Length; ++index)
            {
                // Each byte becomes a backslash plus two uppercase hex digits, the escaped form an
                // LDAP filter uses to match binary values, so 16 bytes give 48 characters.
                stringBuilder.Append('\\');
                stringBuilder.Append(byteArray[index].ToString("X2"));
            }
            return stringBuilder.ToString();
        }

        public static byte[] HexStringToBytes(string hexString)
        {
            // Reads two characters at each even index as one byte, so "0AFF" gives {0x0A, 0xFF};
            // the input must have even length.
            return Enumerable.Range(0, hexString.Length).Where<int>((Func<int, bool>)(index => index % 2 == 0)).Select<int, byte>((Func<int, byte>)(index => Convert.ToByte(hexString.Substring(index, 2), 16))).ToArray<byte>();
        }

        public static string GetFirstStringProperty(
          SearchResult result,
          string propertyName)
        {
            // Returns the first non-null value as text, or an empty string when the property is
            // missing or has only nulls.
            foreach (object current in result.Properties[propertyName])
            {
                if (current != null)
                    return current.ToString();
            }
            return string.Empty;
        }

        public static string GetFirstBoolStringProperty(
          SearchResult result,
          string propertyName)
        {
            foreach (object current in result.Properties[propertyName])
            {
                if (current != null)
                {
                    return current.ToString();
                }
            }
            // Falls back to the text "false" so callers always get a boolean-like string.
            return "false";
        }

        public static bool GetFirstBoolProperty(
          SearchResult result,
          string propertyName)
        {
            foreach (object current in result.Properties[propertyName])
            {
                if (current != null)
                {
                    // Convert.ToBoolean ignores case, so "TRUE" becomes true, but text other than
                    // true or false throws FormatException.
                    return Convert.ToBoolean(current.ToString());
                }
            }
            return false;
        }

        public static byte[] GetFirstBinaryProperty(
          SearchResult result,
          string propertyName)
        {
            foreach (object current in result.Properties[propertyName])
            {
                if (current != null)
                {
                    return (byte[])current;
                }
            }
            // Null signals a missing value, unlike the string helpers, which return empty text.
            return (byte[])null;
        }

        public static string GetFirstStringFromBinaryProperty(
          SearchResult result,
          string propertyName)
        {
            foreach (object current in result.Properties[propertyName])
            {
                if (current != null)
                    return BinaryValueConverter.ToDisplayString((byte[])current);
            }
            return string.Empty;
        }

        public static bool Contains(
          this DirectoryAttribute attribute,
          object value)
        {
            // A missing attribute counts as not containing the value.
            if (attribute == null)
                return false;
            foreach (object current in attribute)
            {
                if (current.Equals(value))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
