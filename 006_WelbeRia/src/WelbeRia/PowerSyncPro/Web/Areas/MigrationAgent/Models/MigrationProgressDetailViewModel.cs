/*
 * Holds batch and runbook lists plus an optional runbook id and phase and status strings, all
 * plain settable properties with no logic.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using System;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class MigrationProgressDetailViewModel
    {
        public IReadOnlyList<BatchDto> Batches { get; set; }

        public IReadOnlyList<RunbookNameDto> Runbooks { get; set; }

        public Guid? RunbookId { get; set; }
        public string Phase { get; set; }
        public string Status { get; set; }
    }
}
