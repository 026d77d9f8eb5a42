/*
 * A single factory method yields an X509Store, so callers reach a certificate store through an
 * interface.
 */
namespace ServiceDiscovery
{
    using System.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Diagnostics.CodeAnalysis;

    public interface ICertStoreProvider
    {
        [ExcludeFromCodeCoverage]
        X509Store OpenStore();
    }
}
