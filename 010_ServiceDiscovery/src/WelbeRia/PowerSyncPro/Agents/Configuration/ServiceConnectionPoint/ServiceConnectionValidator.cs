/*
 * Accepts any string that parses as an absolute URI, whatever its scheme; null and relative
 * strings return false.
 */
namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint;

public class ServiceConnectionValidator : IServiceConnectionValidator
{
    public bool Validate(string uri)
    {
        if(!Uri.TryCreate(uri, UriKind.Absolute, out var parsed)) return false;

        return true;
    }
}
