/*
 * Lists containers found by a paged DirectorySearcher query under the entry the connection helper
 * creates, and returns them as ContainerDetails. The connection is tested first, then objectGUID,
 * cn, distinguishedName and name are loaded for each result. Results lacking a usable cn, GUID or
 * distinguishedName are logged as warnings and skipped, and each kept result also records its
 * parent's distinguished name. SetUpStatusLogging must be called first for those warnings to be
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Import;

public class ActiveDirectoryImportContainersDriverLocal : IActiveDirectoryImportContainersDriverLocal
{
    private readonly IActiveDirectoryConnectionHelper _connectionHelper;
    /// <summary>
    /// Stays null until SetUpStatusLogging is called; until then warnings are silently dropped
    /// through the null-conditional call.
    /// </summary>
    private IDriverStatusLog _logger;

    public ActiveDirectoryImportContainersDriverLocal(IActiveDirectoryConnectionHelper connectionHelper)
    {
        _connectionHelper = connectionHelper;
    }

    public void SetUpStatusLogging(IDriverStatusLog localStatusLog)
    {
        _logger = localStatusLog;
    }

    public IList<ContainerDetails> GetContainers(DirectoryConnectionData directory)
    {
        _connectionHelper.AttemptConnection(directory); // throws an exception on connection failing

        using var domainEntry = _connectionHelper.CreateDirectoryEntry(directory);
        // PageSize makes FindAll fetch results in pages of 1000 past the server's size limit, and
        // CacheResults false avoids holding every result in memory.
        using var searcher = new DirectorySearcher(domainEntry)
        {
            Filter = "(someInvalidAttribute=2)", CacheResults = false, PageSize = 1000
        };
        searcher.PropertiesToLoad.Add("objectGUID");
        searcher.PropertiesToLoad.Add("cn");
        searcher.PropertiesToLoad.Add("distinguishedName");
        searcher.PropertiesToLoad.Add("name");

        var containerDetails = new List<ContainerDetails>();

        using var results = searcher.FindAll();

        foreach (SearchResult searchResult in results)
        {
            // get cn attribute - if not found, then log and skip
            var cn = searchResult.GetAttributeValueAsString("cn");
            // object guid attribute - should never be null. 
            var objectGuidBytes = searchResult.GetAttributeValueAsBinary("objectGUID");
            // A missing objectGUID yields null here rather than an exception, so the check below
            // can skip the entry.
            Guid? objectGUID = objectGuidBytes != null ? new Guid(objectGuidBytes) : null;

            var name = searchResult.GetAttributeValueAsString("name");

            var distinguishedName = searchResult.GetAttributeValueAsString("distinguishedName");

            // name is not checked, so it may be null in the stored details.
            if (string.IsNullOrWhiteSpace(cn) || !objectGUID.HasValue || string.IsNullOrEmpty(distinguishedName))
            {
                _logger?.LogWarning("Missing valid values for container", $"{cn} (not NULL) {objectGUID} (valid Guid) adsPath: {searchResult.Path}");
            }
            else
            {
                // The parent's distinguished name is derived from this entry's own
                // distinguishedName.
                var parentsDistinguishedName = CanonicalNameHelper.GetParentPath(distinguishedName);

                containerDetails.Add(new ContainerDetails(objectGUID.ToUpperString(), name, parentsDistinguishedName, distinguishedName, cn));
            }
        }

        return containerDetails;

    }

    /// <summary>
    /// Disposing this driver also disposes the injected connection helper.
    /// </summary>
    public void Dispose()
    {
        _connectionHelper?.Dispose();
    }
}
