using WelbeRia.PowerSyncPro.Agents;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;

namespace ServiceDiscovery
{
    /// <summary>
    /// Base for agents. It works out the computer name, domain and SIDs in the constructor and
    /// keeps the name, domain and domain SID in the registry store, which later runs read back.
    /// </summary>
    public abstract class AgentBase : IAgentIdentity
    {
        private readonly IRegistryStore _registry;
        private readonly ILogger _logger;

        /// <summary>
        /// Id for the agent to use as Id, Client cert subjectname
        /// </summary>
        private Guid? _agentId;

        public abstract AgentType AgentType { get; }

        public AgentBase(IRegistryStore? registry, ILoggerFactory loggerFactory)
        {
            // AgentRegistry receives this instance while it is still being built, so ComputerName
            // and the other properties are still null at that point.
            _registry = registry ?? new AgentRegistry(this);
            _logger = loggerFactory.CreateLogger("AgentBase");
            // Runs WMI, Active Directory, registry and cloud-join lookups, so constructing an
            // agent can block.
            CheckComputerDomain();
        }

        public string? ComputerName { get; private set; }
        public string? DomainName { get; private set; }
        public string? DomainSid { get; private set; }
        public string? ComputerSid { get; private set; }
        public IRegistryStore Registry => _registry;

        public Guid? AgentId
        {
            get
            {
                // The GUID is read from the registry once and then cached. A missing or unparsable
                // value leaves it null, and every later get reads the registry again.
                if (!_agentId.HasValue)
                {
                    object? value = _registry.ReadValue("AgentId");
                    string? stringValue = value?.ToString();
                    if (stringValue != null && Guid.TryParse(stringValue, out Guid agentIdValue))
                    {
                        _agentId = agentIdValue;
                    }
                }

                return _agentId;
            }
            set
            {
                _agentId = value;
                _registry.WriteValue("AgentId", value.ToString());
            }
        }

        public bool ApplyChanges(bool refresh)
        {
            // The domain can change while the agent is running, so allow the agent to refresh it
            if (refresh)
            {
                DomainName = null;
                // The stored value must be removed too, because CheckComputerDomain reloads
                // DomainName from the registry before detecting it. ComputerName is never cleared
                // here, so a rename is not picked up.
                _registry.DeleteValue("DomainName");
            }

            CheckComputerDomain();

            // Return true if we are joined to a domain
            return !string.IsNullOrWhiteSpace(DomainName);
        }

        /// <summary>
        /// Check if the computer is joined to a domain. The computer name is retrieved first then the domain name
        /// logic follows on from that.
        /// </summary>
        private void CheckComputerDomain()
        {
            // Stored values win over live detection. Only a blank name or domain is detected
            // again.
            ComputerName = _registry.ReadValue("ComputerName") as string;
            DomainName = _registry.ReadValue("DomainName") as string;
            DomainSid = _registry.ReadValue("DomainSid") as string;
            // ComputerSid is never stored, so it is looked up on every call.
            ComputerSid = GetComputerDomainSid()?.ToString();

            // use the FQDN as the computer name if none is stored
            if (string.IsNullOrWhiteSpace(ComputerName))
            {
                ComputerName = GetComputerNameFqdn();
                _registry.WriteValue("ComputerName", ComputerName);
            }

            // check if the computer is joined to the domain
            if (string.IsNullOrWhiteSpace(DomainName))
            {
                // This may be null. DomainName then stays blank, and detection runs again on the
                // next call.
                DomainName = GetDisplayName();
                _registry.WriteValue("DomainName", DomainName);
                // A failed lookup skips the write, so any DomainSid stored earlier stays in the
                // registry and is read back on the next call.
                DomainSid = GetDomainSid()?.ToString();
                if (DomainSid != null)
                {
                    _registry.WriteValue("DomainSid", DomainSid);
                }
            }
        }

        /// <summary>
        /// Finds the domain for the computer, it starts by trying to find domain
        /// via various means before finally going to the registry where as a joined computer
        /// the domain is normally stored in the Tcpip Parameters registry value
        /// </summary>
        /// <returns>The domain or null if the computer is not joined to a domain</returns>
        private string? FindJoinedDomain()
        {
            ManagementObject computerSystem;
            bool isInDomain;
            try
            {
                string className = "Win32_ComputerSystem";
                string filter = $"Name = '{System.Environment.MachineName}'";
                string[] propertiesToSelect = ["DOMAIN", "PartOfDomain"];
                var selectQuery = new SelectQuery(className, filter, propertiesToSelect);
                var searcher = new ManagementObjectSearcher(selectQuery);
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (ManagementBaseObject currentObject in collection)
                    {
                        computerSystem = (ManagementObject)currentObject;
                        // The domain is only taken when PartOfDomain is true, because DOMAIN holds
                        // the workgroup name otherwise.
                        if (computerSystem["PartOfDomain"] is bool b)
                        {
                            isInDomain = b;
                            if (isInDomain && computerSystem["DOMAIN"] is string domain)
                            {
                                return domain;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Catching a general exception is not ideal, but as we have alternative methods
                // this is just here to catch any exceptions and allow another method to trigger
            }

            try
            {
                // GetComputerDomain throws when the machine is not joined, which falls through to
                // the registry check.
                string? domainName = ((ActiveDirectoryPartition)Domain.GetComputerDomain()).Name;
                if (!string.IsNullOrEmpty(domainName))
                {
                    return domainName;
                }
            }
            catch (Exception)
            {
                // Catching a general exception is not ideal, but as we have alternative methods
                // this is just here to catch any exceptions and allow another method to trigger
            }

            try
            {
                // A missing key gives null and a missing value gives the "" default. Both fall
                // through to returning null.
                string? domainName = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters", "Domain", "") as string;
                if (!string.IsNullOrEmpty(domainName))
                {
                    return domainName;
                }
            }
            catch (Exception)
            {
                // Catching a general exception is not ideal, but as we have alternative methods
                // this is just here to catch any exceptions and allow another method to trigger
            }

            return null;
        }

        /// <summary>
        /// The cloud-join lookup is used only when no joined domain is found. A nonzero result
        /// gives "WORKGROUP". Success gives null unless the callback sets azureDomain.
        /// </summary>
        public string? GetDisplayName()
        {
            string? joinedDomain = FindJoinedDomain();
            if (joinedDomain != null)
            {
                return joinedDomain;
            }

            string? azureDomain = null;
            int result = NativeStructReader.ReadNativeStruct(info => azureDomain = info.DomainName);
            if (result != 0)
            {
                var ex = new Win32Exception(result);
                _logger.LogError(ex, "Error calling GetAzureAdJoinInformation");
                return "WORKGROUP";
            }

            return azureDomain;
        }

        private static SecurityIdentifier? GetDomainSid()
        {
            try
            {
                // The machine account is the computer name with a trailing "$". Its SID's
                // account-domain part is the domain SID. Translate throws when the account cannot
                // be resolved, which gives null.
                var account = new NTAccount(Environment.MachineName + "$");
                var sid = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
                return sid.AccountDomainSid;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string GetComputerNameFqdn()
        {
            try
            {
                string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                string hostname = Dns.GetHostName();

                // The DNS domain is appended unless the host name already ends with it, e.g. "pc1"
                // and "corp.example" give "pc1.corp.example".
                return !string.IsNullOrEmpty(domain) && !hostname.EndsWith(domain)
                    ? hostname + "." + domain
                    : hostname;
            }
            catch (Exception)
            {
                // The fallback is the short machine name, not an FQDN.
                return Environment.MachineName;
            }
        }

        private static SecurityIdentifier? GetComputerDomainSid()
        {
            try
            {
                // Children of the local WinNT computer entry are local accounts and groups. The
                // first one whose SID has an account-domain part supplies that part. Built-in
                // groups have none and are skipped.
                using (var localMachine = new DirectoryEntry($"WinNT://{Environment.MachineName},Computer"))
                {
                    foreach (var child in localMachine.Children.Cast<DirectoryEntry>())
                    {
                        try
                        {
                            // Children without a readable objectSID throw here and are skipped.
                            var sid = new SecurityIdentifier((byte[])child.InvokeGet("objectSID"), 0);
                            if (sid.AccountDomainSid != null)
                            {
                                return sid.AccountDomainSid;
                            }
                        }
                        catch (Exception)
                        {
                            // Ignore and try next
                        }
                    }

                    // If no domain SID found, return null
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
