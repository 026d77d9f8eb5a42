/*
 * Bundles a signed header and a signed token, each as a DataWithSignature, with the recipient id,
 * request id and header version.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent
{
    public class SyncPasswordRequest
    {
        public DataWithSignature Header { get; set; }
        public DataWithSignature Token { get; set; }
        public Guid Recipient { get; set; }
        public string RequestId { get; set; }
        
        public PasswordSetHeaderVersion HeaderVersion { get; set; }
    }
}
