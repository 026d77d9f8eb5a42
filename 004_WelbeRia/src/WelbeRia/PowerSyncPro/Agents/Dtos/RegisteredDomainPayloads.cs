/*
 * An agent payload proposes a new registered domain; the matching server payload reports success
 * or an error message.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos
{
    public class UpdateRegisteredDomainPayload : AgentPayload
    {
        public string NewDomain { get; set; }
    }
    
    public class UpdateRegisteredDomainResultPayload : ServerPayload
    {
        public bool Succeeded { get; set; }
        public string ErrorMessage { get; set; }
    }
}
