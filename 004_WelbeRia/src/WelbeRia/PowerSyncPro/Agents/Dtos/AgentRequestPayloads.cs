using WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks;

namespace WelbeRia.PowerSyncPro.Agents.Dtos
{
    /// <summary>
    /// Only UserSids narrows the offline domain join runbooks. Other runbooks are not filtered by
    /// it.
    /// </summary>
    public class AgentRequestRunbooksPayload : AgentPayload
    {

        /// <summary>
        /// Users to filter the offline domain join package runbooks for
        /// </summary>
        public List<string> UserSids { get; set; }
    }

    public class AgentRequestTranslationTablePayload : AgentPayload
    {
        /// <summary>
        /// SIDs to translate within the runbook named by RunbookId.
        /// </summary>
        public List<string> Sids { get; set; }
        public Guid RunbookId { get; set; }
    }
}
