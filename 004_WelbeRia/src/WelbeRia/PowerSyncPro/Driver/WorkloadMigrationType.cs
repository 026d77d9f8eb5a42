/*
 * Which side of a migration a workload covers: none, source, target or both.
 */
using System.ComponentModel;

namespace WelbeRia.PowerSyncPro.Driver;

public enum WorkloadMigrationType
{
    [DisplayName("None")]
    None,
    [DisplayName("Source")]
    Source,
    [DisplayName("Target")]
    Target,
    [DisplayName("Both")]
    Both
}
