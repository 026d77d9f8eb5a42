/*
 * Pairs a signed header and its version with the id of the receiving agent.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;

public class TranslatedPasswordHeader
{
    public DataWithSignature Header { get; set; }
    public PasswordSetHeaderVersion HeaderVersion { get; set; }
    public Guid ReceiverAgentId { get; set; }
}
