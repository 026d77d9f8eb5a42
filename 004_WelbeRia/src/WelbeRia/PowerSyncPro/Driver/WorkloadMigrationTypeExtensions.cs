namespace WelbeRia.PowerSyncPro.Driver;

public static class WorkloadMigrationTypeExtensions
{
    /// <summary>
    /// Determines if the targeted profile is used to act as a source for a migration.
    /// </summary>
    /// <param name="workloadMigrationType"></param>
    /// <returns></returns>
    public static bool IsForSource( this WorkloadMigrationType? workloadMigrationType )
    {
        return workloadMigrationType is WorkloadMigrationType.Source or WorkloadMigrationType.Both;
    }

    /// <summary>
    /// Determines if the targeted profile is used to act as a target for a migration.
    /// </summary>
    /// <param name="workloadMigrationType"></param>
    /// <returns></returns>
    public static bool IsForTarget( this WorkloadMigrationType? workloadMigrationType )
    {
        return workloadMigrationType is WorkloadMigrationType.Target or WorkloadMigrationType.Both;
    }
}
