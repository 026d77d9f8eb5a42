/*
 * Lists the results of a password sync request; GeneralFailure is the default zero value.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;

public enum SyncPasswordResult
{
    GeneralFailure,
    Success,
    AgentNotConnected,
    NewerPasswordSynced
}
