/*
 * Holds the option lists for a user profile report view: integer-keyed machine directories, user
 * directories, source attributes and field selections.
 */
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models
{
    public class UserProfileReportViewModel
    {
        public Dictionary<int, string> MachineDirectories { get; set; }
        public List<string> UserDirectories { get; set; }
        public List<string> SourceAttributes { get; set; }

        public List<string> FieldSelections { get; set; }
    }
}
