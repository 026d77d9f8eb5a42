/*
 * Mutable log record with optional source and target agent ids, user name, correlation id and
 * message, plus an entry type and timestamp.
 */
using WelbeRia.PowerSyncPro.Logging;
using System;

namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public class PasswordSyncLogMessage
    {
        public Guid? SourceAgentId { get; set; }
        public Guid? TargetAgentId { get; set; }
        public string? Username { get; set; }
        public string? CorrelationId { get; set; }
        public LogEntryType Type { get; set; }
        public string? Message { get; set; }
        public DateTimeOffset Time { get; set; }
    }
}
