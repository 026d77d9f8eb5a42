namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint;

public interface IServiceConnectionValidator
{
    /// <summary>
    /// Returns true when the address may be used as a service connection.
    /// </summary>
    bool Validate(string uri);
}
