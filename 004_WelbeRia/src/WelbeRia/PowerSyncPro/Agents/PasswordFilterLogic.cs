/*
 * Turns hexadecimal text into bytes, two digits per byte, and those bytes into a Guid.
 */
using System.Globalization;

namespace WelbeRia.PowerSyncPro.Agents
{


    public static class PasswordFilterLogic
    {
        /// <summary>
        /// Any failure yields Guid.Empty: null or odd-length input, non-hex digits, or a byte count
        /// other than the 16 the Guid constructor needs, so only 32 hex digits can succeed.
        /// </summary>
        public static Guid GetObjectGuid(string objectGuidBytes)
        {
            try
            {
                return new Guid(ConvertHexStringToByteArray(objectGuidBytes));
            }
            catch (Exception)
            {

                return Guid.Empty;
            }
        }

        public static byte[] ConvertHexStringToByteArray(string hexString)
        {
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "The binary key cannot have an odd number of digits: {0}", hexString));
            }
            byte[] HexAsBytes = new byte[hexString.Length / 2];
            for (int index = 0; index < HexAsBytes.Length; index++)
            {
                // Each byte comes from the next digit pair, so "0A1B" gives 0x0A then 0x1B.
                string byteValue = hexString.Substring(index * 2, 2);
                HexAsBytes[index] = byte.Parse(byteValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }


            return HexAsBytes;
        }


    }
}
