/*
 * Mutable log record with an entry type, message, optional detail, optional source and target
 * object names and ids, and a DateTimeOffset timestamp that keeps its UTC offset.
 */
using WelbeRia.PowerSyncPro.Logging;
using System;

namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public class LogMessage
    {
        public LogEntryType LogEntryType { get; set; }

        public string Message { get; set; }

        public string? SourceObjectName { get; set; }

        public string? SourceObjectUid { get; set; }

        public string? TargetObjectName { get; set; }

        public string? TargetObjectUid { get; set; }

        public string? MessageDetail { get; set; }

        public DateTimeOffset DateTime { get; set; }
    }
}
