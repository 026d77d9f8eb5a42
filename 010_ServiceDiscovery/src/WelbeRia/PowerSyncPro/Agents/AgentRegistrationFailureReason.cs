namespace WelbeRia.PowerSyncPro.Agents;

public enum AgentRegistrationFailureReason
{
    Other,
    PSKMissing,
    Registration,
    Certificate,
    Confirmation,
    AgentNameMismatch,
    AgentAlreadyExists,
}
