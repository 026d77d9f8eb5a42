/*
 * A static string field shared across the assembly, null until assigned.
 */
namespace ServiceDiscovery
{
    internal sealed class MachineName2
    {
        internal static string Value;
    }
}
