/*
 * Contract for asking the agent service to fetch runbooks, migrate now, or register.
 */
namespace WelbeRia.PowerSyncPro.MigrationAgent.TrayApplication.AgentService.ServiceControl;

public interface IMigrationAgentServiceController
{
    void CheckRunbooks();
    void StartMigration();
    void Register();
}

public enum MigrationAgentServiceCommands
{
    CheckRunbooks = 1,
    StartMigration = 2
}
