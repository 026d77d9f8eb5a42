/*
 * A deregistration request adds nothing to the base payload, and the reply carries only success.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos;

public class DeregisterAgentPayload : AgentPayload
{
}
public class DeregisterResultPayload : ServerPayload
{
    public bool Succeeded { get; set; }
}
