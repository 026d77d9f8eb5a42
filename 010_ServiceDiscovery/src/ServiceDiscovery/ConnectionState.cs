/*
 * Lists five connection states numbered from zero, so a default-initialized value reads as Idle.
 */
namespace ServiceDiscovery
{
    public enum ConnectionState
    {
        Idle,
        Connecting,
        Connected,
        Disconnecting,
        Faulted,
    }
}
