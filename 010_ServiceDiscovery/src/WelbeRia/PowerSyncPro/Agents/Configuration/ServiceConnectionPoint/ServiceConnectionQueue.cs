/*
 * A first-in, first-out queue of service connections, filled in the order they are enumerated;
 * AvailableConnections builds a new list of the Available ones on each read.
 */
namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint;

public class ServiceConnectionQueue : Queue<ServiceConnection>
{
    public ServiceConnectionQueue(IEnumerable<ServiceConnection> connections) : base(connections) { }

    public List<ServiceConnection> AvailableConnections => this.Where(c => c.Available).ToList();
}
