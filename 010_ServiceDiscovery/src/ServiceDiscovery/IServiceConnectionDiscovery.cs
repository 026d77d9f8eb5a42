/*
 * Declares discovery that returns a ConnectionPointQueue, a queue property and a change event.
 */
using System;

namespace ServiceDiscovery
{
    public interface IServiceConnectionDiscovery
    {
        ConnectionPointQueue DiscoverConnections();

        ConnectionPointQueue ServiceConnections { get; }

        event EventHandler ConnectionsChanged;
    }
}
