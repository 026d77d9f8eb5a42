/*
 * Supplies an X509Store, letting callers swap in the certificate store used.
 */
using System.Security.Cryptography.X509Certificates;

namespace WelbeRia.PowerSyncPro.Agents;

public interface ICertificateStoreProvider
{
    X509Store GetStore();
}
