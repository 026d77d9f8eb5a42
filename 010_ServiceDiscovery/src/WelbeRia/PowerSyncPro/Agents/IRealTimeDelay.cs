/*
 * Declares a cancellable asynchronous wait for a given time span.
 */
namespace WelbeRia.PowerSyncPro.Agents;

public interface IRealTimeDelay
{
    Task DelayForRealTime(TimeSpan timeSpan, CancellationToken cancellationToken);
}
