/*
 * One runbook step log line: runbook id, action, timestamp, message, logon name, severity and
 * phase. RunbookId and Phase are nullable, so they may be absent.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Runbooks;

namespace WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks
{
    public class RunbookStepLogEntryDto 
    {
        public Guid? RunbookId { get; set; }
        public string Action { get; set; }
        public DateTimeOffset MessageDate { get; set; }
        public string Message { get; set; }
        public string LogonName { get; set; }
        public RunbookLogSeverity Severity { get; set; }
        public RunbookPhase? Phase { get; set; }
    }
}
