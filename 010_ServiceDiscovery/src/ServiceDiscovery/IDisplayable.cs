/*
 * A single read-only DisplayName property for types that expose a display name.
 */
namespace ServiceDiscovery
{
    using System.Diagnostics.CodeAnalysis;

    public interface IDisplayable
    {
        string DisplayName { get; }
    }
}
