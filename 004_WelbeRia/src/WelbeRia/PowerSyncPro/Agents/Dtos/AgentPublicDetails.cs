/*
 * Pairs an agent's Guid with its public key bytes, fixed at construction because the setters are
 * private.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos;

public class AgentPublicDetails
{
    public AgentPublicDetails(Guid agentId, byte[] publicKey)
    {
        AgentId = agentId;
        PublicKey = publicKey;
    }
    public Guid AgentId { get; private set; }
    public byte[] PublicKey { get; private set; }
}
