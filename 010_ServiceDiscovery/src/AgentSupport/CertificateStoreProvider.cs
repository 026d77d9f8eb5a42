using System.Security.Cryptography.X509Certificates;
using WelbeRia.PowerSyncPro.Agents;

namespace AgentSupport
{
    /// <summary>
    /// Hands out the agent's certificate store already opened for reading and writing. On Windows
    /// that is the machine's personal store; elsewhere LocalMachine stores are read-only, so the
    /// personal store of the account the agent runs under is used.
    /// </summary>
    internal class CertificateStoreProvider : ICertificateStoreProvider
    {
        public X509Store GetStore()
        {
            var store = new X509Store(StoreName.My, OperatingSystem.IsWindows() ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            return store;
        }
    }
}
