using DirectorySync;

namespace WelbeRia.PowerSyncPro.Agents
{
    /// <summary>
    /// Enum representing the different types of agents.
    /// </summary>
    public enum AgentType
    {
        /// <summary>
        /// Values 1, 2 and 4 skip zero, so default(AgentType) matches no member.
        /// </summary>
        [FieldName("Migration Agent")]
        MigrationAgent = 1,
        [FieldName("Sync Agent")]
        SyncAgent = 2,
        [FieldName("Password Agent")]
        PasswordAgent = 4,
    }
}
