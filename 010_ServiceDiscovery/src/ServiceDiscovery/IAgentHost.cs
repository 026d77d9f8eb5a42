/*
 * Contract for a host that reports whether it is online and able to run, and that attempts a
 * connection.
 */
namespace ServiceDiscovery
{
    using System.Threading;
    using System.Diagnostics.CodeAnalysis;

    public interface IAgentHost
    {
        IConnectionCleaner AgentLogger { get; set; }
        bool IsOnline();
        bool CanRun();
        /// <summary>
        /// Called with no arguments, the endpoint is null, force is false and the token never
        /// cancels.
        /// </summary>
        bool TryConnect(string endpoint = null, bool force = false, CancellationToken cancellationToken = default);
    }
}
