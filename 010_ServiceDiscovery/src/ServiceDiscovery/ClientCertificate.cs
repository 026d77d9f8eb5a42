/*
 * Holds one client certificate for the whole process in a static field, which stays null until
 * something assigns it.
 */
namespace ServiceDiscovery
{
    using System.Security.Cryptography.X509Certificates;

    internal sealed class ClientCertificate
    {
        internal static X509Certificate2 Certificate;
    }
}
