using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using WelbeRia.PowerSyncPro.Agents.Win32;

namespace WelbeRia.PowerSyncPro.Agents;

public abstract class AgentBase : IAgent
{
    private readonly IAgentSettings _AgentSettings;
    private readonly ILogger _logger;

    #region Properties...
    /// <summary>Globally unique com identifier for this agent.</summary>
    private Guid? _AgentId;
    public abstract AgentType AgentType { get; }
    public string ComputerName { get; private set; }
    public string DomainName { get; private set; }
    public string DomainSid { get; private set; }
    public string ComputerSid { get; private set; }
    public IAgentSettings Settings { get => _AgentSettings; }
    public Guid? AgentId
    {
        get
        {
            // A missing or unparsable stored value leaves the id null, and the settings are read
            // again on the next get.
            if (!_AgentId.HasValue)
            {
                string? idString = _AgentSettings.GetValue(SettingKeys.AgentId)?.ToString();
                if (idString != null)
                {
                    if (Guid.TryParse(idString, out Guid id))
                    {
                        _AgentId = id;
                    }
                }
            }
            return _AgentId;
        }
        set
        {
            _AgentId = value;
            // With a null value, ToString gives an empty string, which the getter cannot parse
            // later.
            _AgentSettings.SetValue(SettingKeys.AgentId, value.ToString());
        }
    }
    #endregion Properties...

    public AgentBase(IAgentSettings? agentSettings, ILoggerFactory logger)
    {
        // The default settings get this instance before the derived constructor has run.
        this._AgentSettings = agentSettings ?? new AgentSettings(this);
        this._logger = logger.CreateLogger(GetType().FullName);
        // Runs discovery in the constructor, so the lookups and settings writes happen when the
        // object is created.
        LoadCachedSettings();
    }

    #region Public methods...
    /// <summary>
    /// Setup the agents domain settings.
    /// </summary>
    /// <param name="forceReset">
    /// If true will always attempt to discovery the network domain.
    /// Useful when the network domain may have been removed.
    /// </param>
    /// <returns> True on success, False on failure to load. </returns>
    public bool EnsureDomainLoaded(bool forceReset)
    {
        // Only the domain name is cleared; the cached domain SID stays until LoadCachedSettings
        // finds a new one.
        if (forceReset)
        {
            DomainName = null;
            _AgentSettings.DeleteKey(SettingKeys.DomainName);
        }
        LoadCachedSettings();
        return !string.IsNullOrWhiteSpace(DomainName);
    }
    #endregion Public methods...

    #region Private methods...

    private void LoadCachedSettings()
    {
        ComputerName = _AgentSettings.GetValue(SettingKeys.ComputerName) as string;
        DomainName = _AgentSettings.GetValue(SettingKeys.DomainName) as string;
        DomainSid = _AgentSettings.GetValue(SettingKeys.DomainSid) as string;
        // The computer SID is never cached in settings; it is looked up again on every load and
        // ends up null when the lookup fails.
        ComputerSid = GetComputerSid()?.ToString();
        
        // Update the computer name.
        if (string.IsNullOrWhiteSpace(ComputerName))
        {
            ComputerName = GetComputerName();
            _AgentSettings.SetValue(SettingKeys.ComputerName, ComputerName);
        }
        
        // Load the domain name.
        if (string.IsNullOrWhiteSpace(DomainName))
        {
            DomainName = GetDomain();
            // The name is stored even when GetDomain returns null or "Unknown", so "Unknown"
            // counts as a loaded domain on later runs.
            _AgentSettings.SetValue(SettingKeys.DomainName, DomainName);
            // The domain SID is refreshed only when the domain name had to be discovered again;
            // with a cached domain name the cached SID is used as is.
            DomainSid = GetDomainSid()?.ToString();
            // A null SID is not written, so an earlier cached value stays in settings.
            if (DomainSid != null)
            {
                _AgentSettings.SetValue(SettingKeys.DomainSid, DomainSid);
            }
        }
    }

    #region First attempt - Is the Gateway connected domain?
    /// <summary>
    /// First step of domain discovery: tries the DNS domain of the enabled network adapters,
    /// then the computer's Active Directory domain, then the Windows Update registry values.
    /// </summary>
    /// <returns>Domain Name of the network gateway.</returns>
    private string? GetDomainFromNetworkGateway()
    {
        ManagementObject objMOGateway;

        try
        {
            using ManagementObjectCollection.ManagementObjectEnumerator _enumerator = new ManagementObjectSearcher(query: new SelectQuery(className: nameof(ManagementObject), condition: "ComputerName= '" + System.Environment.MachineName + "'", selectedProperties: new[] { "DNSDomain", "IPEnabled" })).Get().GetEnumerator();
            while (_enumerator.MoveNext())
            {
                objMOGateway = (ManagementObject)_enumerator.Current;
                // IPEnabled is read as a bool only when the WMI value really is a bool; a null or
                // other type counts as not enabled, so that row is skipped.
                if ((((objMOGateway["IPEnabled"]) is bool) ? ((bool)objMOGateway["IPEnabled"]) : (bool)default) == true)
                {
                    string val = objMOGateway["DNSDomain"] as string;
                    if (val != null)
                    {
                        return val;
                    }
                }
            }
        }
        catch(Exception)
        {
        }

        try
        {
            string? info = Domain.GetComputerDomain().Name;
            if (!string.IsNullOrEmpty(info))
            {
                return info;
            }
        }
        catch (Exception)
        {
        }

        // These values exists on some unmanaged devices.
        try
        {
            // An absent key or value gives the empty-string default, which is treated as not
            // found.
            string? value = Microsoft.Win32.Registry.GetValue(keyName: SettingKeys.WindowsUpdateRegistryKey, valueName: SettingKeys.WindowsUpdateDomain, defaultValue: string.Empty) as string;
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
        }
        catch (Exception)
        {
        }
        return null;
    }
    #endregion First attempt - Is the Gateway connected domain?

    /// <summary>
    /// Tries to guess the domain.
    /// </summary>
    /// <returns>The domain name of the computer</returns>
    public string GetDomain()
    {
        string? domain = null;
        
        // Try network gateway.
        string? gatewayDomain = GetDomainFromNetworkGateway();
        if (gatewayDomain != null)
        {
            return gatewayDomain;
        }

        // Try Azure AD.
        int errCode = NetApi32.GetAzureAdJoinInformation(handleInfo: (n) => { domain = n.TenantId; });
        if (errCode != 0)
        {
            Win32Exception exception = new Win32Exception(errCode);
            _logger.LogError(exception, "Unable to get Azure Active Directory information.");
            // "Unknown" is non-blank, so EnsureDomainLoaded reports success in this failure case.
            return "Unknown";
        }
        return domain;
    }

    /// <summary>
    /// Try, but suppress any exceptions which might occur.
    /// When ACL'ed and the user has no permission to work on the security subsystem (policies),
    /// this will end with an exception.  This ensures no bugs in other assemblies are visible.
    /// </summary>
    private static SecurityIdentifier GetDomainSid()
    {
        try
        {
            // The built-in Administrator name is only used to resolve an account under the machine
            // name; its AccountDomainSid is the part kept.
            NTAccount account = new NTAccount(System.Environment.MachineName + "\\Administrator");
            return ((SecurityIdentifier)account.Translate(typeof(SecurityIdentifier))).AccountDomainSid;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The server name or Fully Qualified computer name (FQCN).
    /// </summary>
    /// <returns>The local machine FQCN.</returns>
    private static string GetComputerName()
    {
        try
        {
            string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string host = Dns.GetHostName();
            // The host is left alone when it already ends with the domain, e.g. host "pc1" and
            // domain "corp.local" give "pc1.corp.local". The check is case-sensitive.
            if (!string.IsNullOrEmpty(domain) && !host.EndsWith(domain))
            {
                return host + "." + domain;
            }
            return host;
        }
        catch (Exception)
        {
            // Falls back to the NetBIOS-style machine name, which has no domain part.
            return System.Environment.MachineName;
        }
    }

    /// <summary>
    /// Try, but suppress any exceptions which might occur.
    /// When ACL'ed and the user has no permission to work on the security subsystem (policies),
    /// this will end with an exception.  This ensures no bugs in other assemblies are visible.
    /// </summary>
    private static SecurityIdentifier GetComputerSid()
    {
        try
        {
            using DirectoryEntry machineEntry = new DirectoryEntry($"WinNT://{System.Environment.MachineName},Computer");
            foreach (DirectoryEntry childEntry in machineEntry.Children.Cast<DirectoryEntry>())
            {
                // Children without an objectSID, or with one that will not convert, are skipped.
                try
                {
                    SecurityIdentifier sid = new SecurityIdentifier((byte[])childEntry.InvokeGet(propertyName:"objectSID"), 0);
                    // Local accounts share the machine's account domain SID, so the first child
                    // that has one gives the computer SID.
                    if (sid.AccountDomainSid != (SecurityIdentifier)null)
                    {
                        return sid.AccountDomainSid;
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
        catch (Exception)
        {
            return null;
        }
    }
    #endregion Private methods...

}
