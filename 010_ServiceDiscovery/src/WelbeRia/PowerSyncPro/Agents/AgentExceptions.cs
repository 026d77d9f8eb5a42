namespace WelbeRia.PowerSyncPro.Agents;

/// <summary>
/// The server names these exceptions in its error message when it does not know the agent or
/// cannot verify its signature.
/// </summary>
public class AgentNotFoundException : Exception
{
    public AgentNotFoundException(string message = null) : base(message) { }
}

public class SignatureVerificationFailedException : Exception
{
    public SignatureVerificationFailedException(string message = null) : base(message) { }
}
