/*
 * Holds batch and runbook lists with a title and parent page name, all plain settable properties
 * with no logic.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class RunbookProgressViewModel
    {
        public IReadOnlyList<BatchDto> Batches { get; set; }

        public IReadOnlyList<RunbookNameDto> Runbooks { get; set; }

        public string Title { get; set; }

        public string ParentPageName { get; set; }
    }
}
