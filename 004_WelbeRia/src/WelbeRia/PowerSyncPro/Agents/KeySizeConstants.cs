/*
 * Key lengths in bits: 2048 for RSA and 256 for AES.
 */
namespace WelbeRia.PowerSyncPro.Agents
{
    public class KeySizeConstants
    {
        public const int RsaKeySize = 2048;
        public const int AesKeySize = 256;
    }
}
