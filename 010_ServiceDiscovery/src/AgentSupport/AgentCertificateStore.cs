/*
 * Keeps a certificate store and a registry subkey in step so each other agent's public certificate
 * can be found by agent id. The subkey maps each agent id to a certificate thumbprint, and the
 * store holds the certificates themselves. StoreCertificates reconciles both against a received
 * list of agents, and LoadCertificate reads the mapping and then finds the certificate by
 * thumbprint.
 */
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Driver.Data;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Linq;
using WelbeRia.PowerSyncPro;

namespace AgentSupport {
    internal class AgentCertificateStore : WelbeRia.PowerSyncPro.Agents.IAgentCertificatesStorage {
        private const string KeysSubKeyName = "Agents";
        
        private readonly IAgentSettings _agentSettings;
        private readonly ICertificateStoreProvider _storeProvider;

        
        public AgentCertificateStore(IAgentSettings agentSettings, ICertificateStoreProvider storeProvider) {
            _agentSettings = agentSettings;
            _storeProvider = storeProvider;
        }

        public X509Certificate2? LoadCertificate(Guid agentId) {
            var agentKey = agentId.ToUpperString();
            
            using var baseKey = _agentSettings.GetBaseKey(true);
            // CreateSubKey opens the subkey or creates it if it is missing, so a first lookup
            // finds no value and returns null.
            using var agentsKey = baseKey.CreateSubKey(KeysSubKeyName, true);
            var thumbprintValue = agentsKey.GetValue(agentKey);
            if (thumbprintValue == null) {
                return null;
            }

            using var store = _storeProvider.GetStore();
            // With validOnly set to false, expired or untrusted certificates still match; the
            // first match is returned, or null if none match.
            return store.Certificates
                .Find(X509FindType.FindByThumbprint, thumbprintValue, false)
                .FirstOrDefault();
        }

        public void StoreCertificates(AgentPublicDetailsHeader details) {
            using var store = _storeProvider.GetStore();
            using var baseKey = _agentSettings.GetBaseKey(true);
            using var agentsKey = baseKey.CreateSubKey(KeysSubKeyName, true);


            // Value names are compared to agent ids ignoring case, so names written by
            // ToUpperString still match the ToString form. Any id absent from the received list
            // loses both its registry value and its certificate.
            var agentsKeysToRemove = agentsKey.GetValueNames()
                .Where(agentIdString => !details.OtherAgentDetails
                    .Any(d => d.AgentId.ToString().Equals(agentIdString, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            
            foreach (var agentKeyName in agentsKeysToRemove) {
                var existingThumbprint = agentsKey.GetValue(agentKeyName) as string;
                RemoveCertificate(existingThumbprint, store);
                agentsKey.DeleteValue(agentKeyName);
            }

            foreach (var detail in details.OtherAgentDetails) {
                var certificate = new X509Certificate2(detail.PublicKey);
                var agentKeyName = detail.AgentId.ToUpperString();
                
                var existingThumbprint = agentsKey.GetValue(agentKeyName) as string;
                // A matching thumbprint leaves the store and the registry untouched. A new agent
                // has no value, so the null differs, the removal returns early and only the add
                // runs.
                if (existingThumbprint != certificate.Thumbprint) {
                    RemoveCertificate(existingThumbprint, store);

                    store.Add(certificate);
                    agentsKey.SetValue(agentKeyName, certificate.Thumbprint, RegistryValueKind.String);
                }
            }
        }

        private void RemoveCertificate(string? thumbprint, X509Store store) {
            if (thumbprint == null) {
                return;
            }

            var certs = store.Certificates
                .Find(X509FindType.FindByThumbprint, thumbprint, false);
           
            // Only a single exact match is removed; zero or several matches leave the store
            // unchanged.
            if (certs.Count == 1) {
                store.Remove(certs[0]);
            }


        }
    }
}
