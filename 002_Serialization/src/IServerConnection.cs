using System.Threading;

namespace Serialization;

/// <summary>
/// A connection to the agent server.
/// </summary>
public interface IServerConnection
{
    /// <summary>
    /// Gets the URL of the server.
    /// </summary>
    string ServerUrl { get; }

    /// <summary>
    /// Disconnects from the server.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    void Disconnect(CancellationToken cancellationToken);
}
