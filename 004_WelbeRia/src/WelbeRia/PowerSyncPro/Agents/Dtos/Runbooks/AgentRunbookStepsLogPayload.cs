/*
 * Agent payload that sends a batch of runbook step log entries.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;

namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks
{
    public class AgentRunbookStepsLogPayload: AgentPayload
    {
        public List<RunbookStepLogEntryDto> LogEntries { get; set; }
    }
}
