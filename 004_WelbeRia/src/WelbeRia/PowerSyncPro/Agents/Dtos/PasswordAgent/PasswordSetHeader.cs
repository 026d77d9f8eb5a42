/*
 * Holds a password set's hash, target domain and object GUID, the sending and receiving agent ids,
 * and a request id.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent
{
    public class PasswordSetHeader
    {
        public byte[] Hash { get; set; }
        public string TargetDomain { get; set; }
        public string TargetObjectGuid { get; set; }
        
        public Guid SenderAgentId { get; set; }
        public Guid ReceiverAgentId { get; set; }
        public string RequestId { get; set; }
    }
}
