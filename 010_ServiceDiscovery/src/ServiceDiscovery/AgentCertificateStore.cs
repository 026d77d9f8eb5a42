/*
 * Keeps agent client certificates in a certificate store opened through the injected provider,
 * with an "Agents" registry subkey mapping each agent's key to its certificate thumbprint.
 * GetCertificate reads that mapping and then searches the store by thumbprint. StoreCertificate
 * brings both the subkey and the store in line with a supplied certificate list, using DeleteCert
 * as the shared removal step.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace ServiceDiscovery
{
    internal class AgentCertificateStore : ICertificateProvider
    {
        private readonly IRegistryStore _registry;
        private readonly ICertStoreProvider _certStoreProvider;

        public AgentCertificateStore(IRegistryStore registry, ICertStoreProvider certStoreProvider)
        {
            _registry = registry;
            _certStoreProvider = certStoreProvider;
        }

        public X509Certificate2? GetCertificate(Guid agentId)
        {
            // The registry value name comes from AsWindowsHexString on the agent id, the same form
            // StoreCertificate writes under.
            string subjectName = agentId.AsWindowsHexString();
            using (RegistryKey? rootKey = _registry.OpenKey(true))
            {
                // CreateSubKey opens the existing "Agents" subkey or creates it, so an agent that
                // was never stored returns null here instead of failing.
                using (RegistryKey? instanceKey = rootKey.CreateSubKey("Agents", true))
                {
                    object? value = instanceKey.GetValue(subjectName);
                    if (value == null)
                    {
                        return null;
                    }

                    X509Store authStore = _certStoreProvider.OpenStore();
                    try
                    {
                        // validOnly is false, so expired or untrusted certificates are still
                        // returned; if no thumbprint matches, the result is null.
                        var clientCertificate = authStore.Certificates.Find(X509FindType.FindByThumbprint, value, false).FirstOrDefault();
                        return clientCertificate;
                    }
                    finally
                    {
                        if (authStore != null)
                        {
                            authStore.Dispose();
                        }
                    }
                }
            }
        }

        public void StoreCertificate(CertificateInfo certificateInfo)
        {
            using (var authStore = _certStoreProvider.OpenStore())
            using (RegistryKey? rootKey = _registry.OpenKey(true))
            using (RegistryKey? instanceKey = rootKey.CreateSubKey("Agents", true))
            {
                // First pass prunes: a value whose name matches no supplied AgentId text, compared
                // ignoring case, has its certificate removed from the store and its registry entry
                // deleted.
                string[] valueNames = instanceKey.GetValueNames();
                for (int index = 0; index < valueNames.Length; ++index)
                {
                    string valueName = valueNames[index];
                    if (!certificateInfo.Certificates.Any(i => i.AgentId.ToString().Equals(valueName, StringComparison.OrdinalIgnoreCase)))
                    {
                        string? value = instanceKey.GetValue(valueName) as string;
                        DeleteCert(value, authStore);
                        instanceKey.DeleteValue(valueName);
                    }
                }

                foreach (AgentCertificate cert in certificateInfo.Certificates)
                {
                    X509Certificate2 x509Certificate2 = new X509Certificate2(cert.Contents);
                    string rKey = cert.AgentId.AsWindowsHexString();
                    string? value = instanceKey.GetValue(rKey) as string;
                    // If the thumbprint matches the stored one, the certificate is already in
                    // place and the store is left alone; otherwise the old certificate is removed
                    // before the new one is added and its thumbprint recorded.
                    if (value != x509Certificate2.Thumbprint)
                    {
                        DeleteCert(value, authStore);
                        authStore.Add(x509Certificate2);
                        instanceKey.SetValue(rKey, x509Certificate2.Thumbprint, RegistryValueKind.String);
                    }
                }
            }
        }

        private void DeleteCert(string? thumbprint, X509Store authStore)
        {
            // A null thumbprint comes from a missing registry value, which is the case for an
            // agent seen for the first time.
            if (thumbprint == null)
            {
                return;
            }
            // Find all certificates that match the thumbprint
            X509Certificate2Collection found = authStore.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);

            // If there's exactly one match, remove it
            if (found.Count == 1)
            {
                authStore.Remove(found[0]);
            }
        }
    }
}
