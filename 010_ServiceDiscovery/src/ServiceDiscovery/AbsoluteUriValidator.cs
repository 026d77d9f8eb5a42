/*
 * Passes only strings that parse as absolute URIs; relative or unparseable input fails.
 */
using System;

namespace ServiceDiscovery;

public class AbsoluteUriValidator : IPathFilter
{
    public bool IsMatch(string uri)
    {
        if (!Uri.TryCreate(uri, UriKind.Absolute, out _)) return false;

        return true;
    }
}
