/*
 * Helpers for reading Active Directory search results and formatting values for directory queries.
 * Each SearchResult extension walks the named property's values, uses the first non-null one and
 * otherwise returns its own fallback. The octet-string builders turn bytes into hex text, and
 * StringToByteArray turns plain hex back into bytes.
 */
using System;
using System.Collections.Concurrent;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using WelbeRia.PowerSyncPro;
using WelbeRia.PowerSyncPro.Agents.Dtos;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory
{
    public static class ActiveDirectoryExtensions
    {

        /// <summary>
        /// Gives the suffix to append to a host name: 389 gives ":389", while 0 means no explicit
        /// port and gives an empty string.
        /// </summary>
        public static string ToPortString(this int port)
        {
            if (port == 0)
            {
                return string.Empty;
            }

            return ":" + port.ToString();
        }

        #region Object Attributes

        /// <summary>
        /// Writes each byte as two uppercase hex digits with no separator, so {0x0A, 0xFF} becomes
        /// "0AFF"; null gives an empty string.
        /// </summary>
        public static string BuildOctetString(byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            for (var i = 0; i < bytes.Length; i++)
            {
                sb.Append(bytes[i].ToString("X2"));
            }

            return sb.ToString();
        }
        /// <summary>
        /// Prefixes every byte with a backslash, the escaped-byte form LDAP filters use for binary
        /// values; bytes follow Guid.ToByteArray order, so the output differs from the GUID's usual
        /// text form.
        /// </summary>
        public static string BuildOctetString(Guid guid)
        {
            var bytes = guid.ToByteArray();
            var sb = new StringBuilder();
            for (var i = 0; i < bytes.Length; i++)
            {
                sb.Append('\\');
                sb.Append(bytes[i].ToString("X2"));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Reads two characters from each even index, so "0AFF" gives {0x0A, 0xFF}; an odd length
        /// makes the last Substring throw, and non-hex text makes Convert.ToByte throw.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        #endregion
        public static string GetAttributeValueAsString(this SearchResult resultAttribute, string propertyName) 
        {
            foreach (var p in resultAttribute.Properties[propertyName])
            {
                if (p != null)
                {
                    return p.ToString();
                }
            }
            return string.Empty;
        }

        public static string GetAttributeAsBooleanString(this SearchResult resultAttribute, string propertyName)
        {
            foreach (var p in resultAttribute.Properties[propertyName])
            {
                if (p != null)
                {
                    return p.ToString();
                }
            }
            // The first value is returned as is; only a missing value becomes the literal "FALSE".
            return "FALSE";
        }

        public static bool GetAttributeAsBoolean(this SearchResult resultAttribute, string propertyName)
        {
            foreach (var p in resultAttribute.Properties[propertyName])
            {
                if (p != null)
                {
                    // Convert.ToBoolean accepts "TRUE" or "FALSE" in any case and throws
                    // FormatException for other text.
                    return Convert.ToBoolean(p.ToString());
                }
            }
            return false;
        }

        public static byte[] GetAttributeValueAsBinary(this SearchResult resultAttribute, string propertyName)
        {
            foreach (var p in resultAttribute.Properties[propertyName])
            {
                if (p != null)
                {
                    // Only the first non-null value is checked; if it is not a byte array the
                    // result is null.
                    return p as byte[];
                }
            }
            return null;
        }

        public static string GetAttributeValueAsOctetString(this SearchResult resultAttribute, string propertyName) 
        {
            foreach (var p in resultAttribute.Properties[propertyName])
            {
                if (p != null)
                {
                    // A first value that is not a byte array reaches BuildOctetString as null and
                    // so yields an empty string.
                    return BuildOctetString(p as byte[]);
                }
            }
            return string.Empty;
        }

        public static bool ContainsValue(this System.DirectoryServices.Protocols.DirectoryAttribute values, object value)
        {
            if(values == null) { return false; }
            foreach(var v in values)
            {
                if (v.Equals(value))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
