/*
 * Carries a password from sender to recipient, with its last-set and UTC time values and a header
 * hash.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent
{
    public class PasswordToken
    {
        public string Sender { get; set; }
        public string Recipient { get; set; }
        public string Password { get; set; }
        public long PwdLastSet { get; set; }
        public long UtcTime { get; set; }
        public byte[] HeaderHash { get; set; }
    }
}
