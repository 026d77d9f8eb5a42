using WelbeRia.PowerSyncPro.Agents;


namespace WelbeRia.PowerSyncPro.SyncAgent;

[Singleton]
public class DomainStateSavedHandler : IDomainStateSavedHandler, ISingleton
{
    // define the delegate type for the event
    public delegate void DomainStateUpdatedEventHandler();

    // create the event using the delegate type
    public event DomainStateUpdatedEventHandler? OnDomainStateUpdated;

    // define a method to trigger the event
    public void NotifyDomainsUpdated()
    {
        // With no subscribers this does nothing; handlers run synchronously on the caller's
        // thread.
        OnDomainStateUpdated?.Invoke();
    }
}
