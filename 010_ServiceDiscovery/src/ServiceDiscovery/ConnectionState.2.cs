/*
 * Lists five connection states; Idle comes first, so it has the underlying value zero and is the
 * default.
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
