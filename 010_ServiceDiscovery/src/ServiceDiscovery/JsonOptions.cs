/*
 * Shares one System.Text.Json options instance through a static field, which stays null until
 * assigned.
 */
namespace ServiceDiscovery
{
    using System.Text.Json;

    internal sealed class JsonOptions
    {
        internal static JsonSerializerOptions Settings;
    }
}
