/*
 * Holds runbook names, optional runbook, phase and agent values, a logon name and a severity list
 * for a log view; the only logic is one alias property.
 */
using WelbeRia.PowerSyncPro.Logging;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks;
using System;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class MigrationProgressLogViewModel
    {
        public IReadOnlyList<RunbookNameDto> Runbooks { get; set; }

        public Guid? RunbookId { get; set; }
        public RunbookPhase? Phase { get; set; }

        public string Severity { get; set; }

        public Guid? AgentId { get; set; }

        public string LogonName { get; set; }

        public List<LogEntryType> SeverityList { get; set; }
        /// <summary>
        /// Severities stores nothing itself: it reads and writes the SeverityList value, so
        /// assigning either replaces the list seen through both, and both start null.
        /// </summary>
        public List<LogEntryType> Severities { get => SeverityList; set => SeverityList = value; }
    }
}
