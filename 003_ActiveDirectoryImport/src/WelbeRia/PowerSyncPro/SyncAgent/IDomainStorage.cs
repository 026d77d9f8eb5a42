/*
 * Declares storage for domain details: loading all of them with or without passwords, loading one
 * by domain name, listing the names, and saving a list with or without passwords.
 */
using System.Security.Cryptography;
using WelbeRia.PowerSyncPro.Driver;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.SyncAgent.Resources;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Model;
using Google.Protobuf;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.SyncAgent
{
    public interface IDomainStorage
    {
        IList<DomainDetail> LoadDomainDetails(bool loadPasswords);
        DomainDetail LoadDomainDetails(string domainName);
        ICollection<string> LoadDomainNames();

        void StoreDomainDetails(IList<DomainDetail> domainDetails,
                                bool storePassword);
    }
}
