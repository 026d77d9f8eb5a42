/*
 * Agent payload listing status updates, each naming a runbook, an optional phase, a timestamp, the
 * last error and a status.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;

namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks
{
    public class RunbookStatusUpdate
    {
        public Guid RunbookId { get; set; }
        public RunbookPhase? Phase { get; set; }
        public DateTimeOffset LastUpdate { get; set; }
        public string LastError { get; set; }
        public RunbookStatus Status { get; set; }

        /// <summary>
        /// True only when both updates have the same runbook and phase and this LastUpdate is
        /// strictly earlier. A null Phase matches only another null Phase.
        /// </summary>
        public bool IsOlder(RunbookStatusUpdate other)
        {
            return RunbookId == other.RunbookId && Phase == other.Phase && LastUpdate < other.LastUpdate;
        }
    }

    public class RunbookStatusUpdatePayload : AgentPayload
    {
        public List<RunbookStatusUpdate> RunbookStatusUpdates { get; set; }
    }
}
