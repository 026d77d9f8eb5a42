/*
 * Finds service connection points in the directory's configuration area and returns every
 * serviceBindingInformation value they carry as a list of strings. GetProxyUrls opens the search
 * root through LoadCmsConfigurationContainerEntry, which builds an LDAP path from the optional
 * Domain, ContainerPath and credentials in the settings. When no ContainerPath is set,
 * GetDefaultContainerPath reads configurationNamingContext from RootDSE on the same domain, with
 * the same credentials. Objects without binding information are skipped, and with the flag at its
 * initial true an empty overall result throws instead of returning an empty list.
 */
using System.DirectoryServices;
using WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Configuration;
using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.Agents.Configuration.ServiceConnectionPoint.Discovery;

public class ProxyDiscoveryClient : IProxyDiscoveryClient
{
    private readonly ServiceConnectionPointSettings _serviceConnectionPointSettings;

    /// <summary>
    /// COMException.ErrorCode is a signed int, so the catch casts it to uint before comparing it
    /// with this value.
    /// </summary>
    private const uint E_ADS_COLUMN_NOT_SET = 0x8007054B;

    private const string ServiceBindingInformation = "serviceBindingInformation";
    private const string ServiceClassName = "cbf5cd4c-24df-4727-8ff3-b533cae18abb";
    private bool _throwExceptionIfNoConnectionPointFound = true;

    public ProxyDiscoveryClient(ServiceConnectionPointSettings serviceConnectionPointSettings)
    {
        _serviceConnectionPointSettings=serviceConnectionPointSettings;
    }

    /// <summary>
    /// Searches the configuration container for service connection points whose keywords hold
    /// ServiceClassName and returns their binding information (the proxy or server addresses).
    /// </summary>
    public List<string> GetProxyUrls()
    {
        var urls = new List<string>();
        using var container = LoadCmsConfigurationContainerEntry();
        // Both the object class and the keyword must match, only the binding attribute is
        // requested, and the search covers the whole subtree under the container.
        using var searcher = new DirectorySearcher(container,
            $"(&(objectClass=serviceConnectionPoint)(keywords={ServiceClassName}))",
            new[] { ServiceBindingInformation }, SearchScope.Subtree);
        using var results = searcher.FindAll();
        foreach (SearchResult result in results)
        {
            try
            {
                // The attribute can hold several values, so one connection point may add several
                // entries, in the order the directory returns them.
                foreach (var value in result.Properties[ServiceBindingInformation])
                {
                    urls.Add(value.ToString()!);
                }
            }
            catch (System.Runtime.InteropServices.COMException ex) when ((uint)ex.ErrorCode == E_ADS_COLUMN_NOT_SET)
            {
                // A connection point without binding information has no address to offer.
            }
        }

        // Connection points that exist but have no binding information still count as nothing
        // found here.
        if (urls.Count == 0 && _throwExceptionIfNoConnectionPointFound)
        {
            throw new Exception("No service connection point found for " + ServiceClassName);
        }
        return urls;
    }

    DirectoryEntry LoadCmsConfigurationContainerEntry()
    {
        var domain = _serviceConnectionPointSettings?.Domain;
        if (domain != null)
        {
            domain += "/";
        }
        // An explicit ContainerPath wins, and RootDSE is contacted only when it is null; the
        // domain passed on already carries its slash.
        var containerPath = _serviceConnectionPointSettings?.ContainerPath ?? GetDefaultContainerPath(domain);
            
        // The entry is returned to the caller, which owns it and disposes it.
        return new DirectoryEntry($"LDAP://{domain}{containerPath}", _serviceConnectionPointSettings?.UserName,
            _serviceConnectionPointSettings?.Password);
    }

    string GetDefaultContainerPath(string domain)
    {
        var rootDsePath = $"LDAP://{domain}RootDSE";

        using (var rootDse = new DirectoryEntry(rootDsePath, _serviceConnectionPointSettings?.UserName,
                   _serviceConnectionPointSettings?.Password))
        {
            // Loads just this one attribute into the property cache before it is read.
            rootDse.RefreshCache(new[] { "configurationNamingContext" });
            var result = rootDse.Properties["configurationNamingContext"]?.Value?.ToString();
            // A missing attribute stops the lookup here, so GetProxyUrls never starts a search.
            if (result == null)
            {
                throw new Exception("Unable to get configurationNamingContext");
            }
            return "CN=Configuration," + result;
        }
    }
}
