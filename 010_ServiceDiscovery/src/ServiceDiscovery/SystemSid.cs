/*
 * Shares one SecurityIdentifier across the assembly through a static field, null until assigned.
 */
namespace ServiceDiscovery
{
    using System.Security.Principal;

    internal sealed class SystemSid
    {
        internal static SecurityIdentifier Value;
    }
}
