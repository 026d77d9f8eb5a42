/*
 * Declares a single cleanup operation keyed by a name.
 */
namespace ServiceDiscovery
{
    public interface IConnectionCleaner
    {
        void CleanUp(string name);

    }
}
