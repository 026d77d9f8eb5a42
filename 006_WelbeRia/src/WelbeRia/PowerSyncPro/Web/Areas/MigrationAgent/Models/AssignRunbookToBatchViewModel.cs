/*
 * Holds a read-only list of time zone type records for a view, with no logic of its own.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class AssignRunbookToBatchViewModel
    {
        public IReadOnlyList<TimezoneTypeDto> TimezoneTypes { get; set; }
    }
}
