namespace WelbeRia.PowerSyncPro.Agents.Dtos
{
    /// <summary>
    /// Base for every server-to-agent payload. The agent compares AgentType and Certificate with
    /// its own values before processing.
    /// </summary>
    public abstract class ServerPayload
    {
        /// <summary>
        /// This allows the agent to check that the server has the correct information about itself,  it should match the value held by the server
        /// otherwise the agent might have been out of date and the payload should not be processed
        /// </summary>
        public AgentType AgentType { get; set; }
        
        /// <summary>
        /// This allows the agent to double check that the server has the correct certificate, it should match the value held by the server
        /// otherwise the agent might have been out of date and the payload should not be processed
        /// </summary>
        public byte[] Certificate { get; set; }
    }
}
