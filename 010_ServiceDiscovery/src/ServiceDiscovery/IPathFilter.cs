/*
 * Declares a predicate that decides whether a path string matches.
 */
using System.Net.NetworkInformation;
using System.Security.Principal;

namespace ServiceDiscovery
{
    public interface IPathFilter
    {
        bool IsMatch(string path);
    }
}
