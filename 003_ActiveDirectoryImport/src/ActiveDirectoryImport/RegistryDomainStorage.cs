/*
 * Keeps domain connection settings in the registry under a Config key below the configuration
 * tool's base key, with one subkey per server name. Each subkey holds the username, SSL flag,
 * port, domain name and an encrypted password. The loaders share ReadDomain, which decrypts with
 * DPAPI-NG and falls back to machine-scope DPAPI. StoreDomainDetails encrypts the same way,
 * falling back on failure, and deletes server subkeys absent from the list it is given.
 */
using System.Security.Cryptography;
using System.Text;
using WelbeRia.PowerSyncPro;
using WelbeRia.PowerSyncPro.Agents;
using WelbeRia.PowerSyncPro.Encryption.DPAPI;
using WelbeRia.PowerSyncPro.SyncAgent;
using WelbeRia.PowerSyncPro.SyncAgentConfigurationTool.Data.Model;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace ActiveDirectoryImport;

class RegistryDomainStorage : IDomainStorage, ITransient
{
    /// <summary>
    /// Subkey and value names; StoreDomainDetails and ReadDomain must agree on them.
    /// </summary>
    private const string ConfigKeyName = "Config";
    private const string UsernameKeyName = "Username";
    private const string SslKeyName = "SSL";
    private const string PortKeyName = "Port";
    private const string NameKeyName = "Name";
    private const string ConnectionInfoKeyName = "ConnectionInfo";
    private readonly ILogger _logger;

    public RegistryDomainStorage(ILoggerFactory logger)
    {
        _logger = logger.CreateLogger(nameof(RegistryDomainStorage));
    }
    /// <summary>
    /// Returns the first server whose Name value equals domainName by exact, case-sensitive
    /// comparison. Returns null when there is no Config key or no server matches.
    /// </summary>
    public DomainDetail? LoadDomainDetails(string domainName)
    {
        using var baseKey = AgentSettings.GetBaseKey(AgentType.ConfigurationTool, false);
        using var configKey = baseKey.OpenSubKey(ConfigKeyName);

        if (configKey == null)
            return null;

        var dataProtector = new DpapiNGDataProtector();

        foreach (var serverName in configKey.GetSubKeyNames())
        {
            using var serverKeyRef = configKey.OpenSubKey(serverName);

            if (serverKeyRef == null)
            {
                continue;
            }

            if (serverKeyRef.GetValue(NameKeyName) as string != domainName)
                continue;

            return ReadDomain(serverKeyRef, serverName, dataProtector);
        }

        return null;
    }

    /// <summary>
    /// The set collapses servers that share a domain name into one entry. It returns empty when no
    /// Config key exists.
    /// </summary>
    public ICollection<string> LoadDomainNames()
    {
        using var baseKey = AgentSettings.GetBaseKey(AgentType.ConfigurationTool, false);
        using var configKey = baseKey.OpenSubKey(ConfigKeyName);
        var names = new HashSet<string>();
        if (configKey == null)
            return names;
        foreach (var serverName in configKey.GetSubKeyNames())
        {
            using var serverKey = configKey.OpenSubKey(serverName);
            if (serverKey == null)
            {
                continue;
            }

            if (serverKey.GetValue(NameKeyName) is string domainName)
                names.Add(domainName);
        }

        return names;
    }

    /// <summary>
    /// Yields one entry per server subkey, including those with no Name value. Passing a null
    /// protector to ReadDomain skips password decryption.
    /// </summary>
    public IList<DomainDetail> LoadDomainDetails(bool loadPasswords)
    {
        List<DomainDetail> results = new();

        using var baseKey = AgentSettings.GetBaseKey(AgentType.ConfigurationTool, false);
        using var configKey = baseKey.OpenSubKey(ConfigKeyName);

        if (configKey == null)
            return results;

        var dataProtector = new DpapiNGDataProtector();

        foreach (var serverName in configKey.GetSubKeyNames())
        {
            using var serverKeyRef = configKey.OpenSubKey(serverName);

            if (serverKeyRef == null)
            {
                continue;
            }

            results.Add(ReadDomain(serverKeyRef, serverName, loadPasswords ? dataProtector : null));
        }

        return results;
    }

    /// <summary>
    /// Missing values get defaults: no Username gives "" and no Port gives 0. SSL is true only for
    /// the integer 1, so 2 or a string "1" reads as false. A Port stored as the string "636" also
    /// reads as 0.
    /// </summary>
    private DomainDetail ReadDomain(RegistryKey serverKeyRef, string serverName, DpapiNGDataProtector? dataProtector)
    {
        DomainDetail domainDetail = new DomainDetail(serverName, serverKeyRef.GetValue(UsernameKeyName) as string ?? "")
        {
            DomainName = serverKeyRef.GetValue(NameKeyName) as string,
            UseSsl = serverKeyRef.GetValue(SslKeyName) as int? == 1,
            Port = serverKeyRef.GetValue(PortKeyName) as int? ?? 0,
        };

        if (dataProtector != null)
        {
            // If both decryptions fail, Password stays unset and only a warning is logged.
            var passwordEncrypted = serverKeyRef.GetValue(ConnectionInfoKeyName) as byte[];
            try
            {
                domainDetail.Password =
                    Encoding.UTF8.GetString(dataProtector.UnprotectSecret(passwordEncrypted));
            }
            catch (Exception)
            {
                // Just in case something went wrong, fall back on legacy decryption using the machine key
                try
                {
                    // Reads values written by the machine-scope fallback in StoreDomainDetails.
                    domainDetail.Password = Encoding.UTF8.GetString(
                        ProtectedData.Unprotect(passwordEncrypted, null, DataProtectionScope.LocalMachine));
                }
                catch (Exception)
                {
                    // Continue without a password
                    _logger.LogWarning("Failed to decrypt the password from the registry");
                }
            }
        }

        return domainDetail;
    }

    /// <summary>
    /// The given list replaces the stored set: listed servers are created or updated, and all
    /// others are deleted.
    /// </summary>
    public void StoreDomainDetails(IList<DomainDetail> domainDetails, bool storePassword)
    {
        using var baseKey = AgentSettings.GetBaseKey(AgentType.ConfigurationTool, true);
        using var configKey = baseKey.CreateSubKey(ConfigKeyName);
        var existing = configKey.GetSubKeyNames();

        // The match ignores case, as registry key names do. An existing "DC01" therefore survives
        // an incoming "dc01" instead of being deleted.
        var removePending =
            new HashSet<string>(existing, StringComparer.OrdinalIgnoreCase);

        var dataProtector = new DpapiNGDataProtector();

        foreach (var updatedServer in domainDetails)
        {
            removePending.Remove(updatedServer.ServerName);

            using var serverKey = configKey.CreateSubKey(updatedServer.ServerName, true);

            serverKey.SetValue(UsernameKeyName, updatedServer.Username);
            serverKey.SetValue(SslKeyName, updatedServer.UseSsl ? 1 : 0);
            serverKey.SetValue(PortKeyName, updatedServer.Port);
            // A null DomainName leaves any existing Name value in place.
            if (updatedServer.DomainName != null)
                serverKey.SetValue(NameKeyName, updatedServer.DomainName);

            // When storePassword is false or the password is empty, the existing ConnectionInfo is
            // kept. The previously saved password therefore survives updates that do not carry
            // one.
            if (storePassword)
            {
                if (!string.IsNullOrEmpty(updatedServer.Password))
                {
                    try
                    {
                        var encryptedPassword = dataProtector.ProtectSecret(Encoding.UTF8.GetBytes(updatedServer.Password));

                        // Test that it is decryptable
                        var decrypted = dataProtector.UnprotectSecret(encryptedPassword);

                        serverKey.SetValue(ConnectionInfoKeyName, encryptedPassword, RegistryValueKind.Binary);
                    }
                    catch (Exception)
                    {
                        // Used when DPAPI-NG protection or its round-trip check throws;
                        // ReadDomain's fallback reads this form.
                        serverKey.SetValue(ConnectionInfoKeyName, ProtectedData.Protect(Encoding.UTF8.GetBytes(updatedServer.Password), null, DataProtectionScope.LocalMachine), RegistryValueKind.Binary);
                    }
                }
            }
        }

        // Deletes each stored server not in the incoming list, with all its values; an empty list
        // removes every server.
        foreach (var removed in removePending)
        {
            configKey.DeleteSubKeyTree(removed);
        }
    }
}
