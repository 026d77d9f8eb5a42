/*
 * One method that returns a list of name strings.
 */
namespace ServiceDiscovery
{
    using System.Diagnostics.CodeAnalysis;
    using System.Collections.Generic;

    public interface IListProvider
    {
        [ExcludeFromCodeCoverage]
        List<string> GetNames();
    }
}
