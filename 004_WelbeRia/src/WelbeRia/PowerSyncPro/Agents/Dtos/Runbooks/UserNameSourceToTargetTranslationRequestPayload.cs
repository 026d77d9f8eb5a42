/*
 * Agent payload sending user names to translate for one runbook.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks
{
    public class UserNameSourceToTargetTranslationRequestPayload : AgentPayload
    {
        public List<string> UserNames { get; set; }
        public Guid RunbookId { get; set; }
    }
}
