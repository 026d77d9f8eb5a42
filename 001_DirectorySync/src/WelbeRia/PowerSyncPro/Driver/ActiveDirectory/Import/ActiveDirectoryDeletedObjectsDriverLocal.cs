/*
 * Reads objects from the domain's Deleted Objects container using a filter built from a USN, and
 * returns each one as an EntryObjectResult holding objectGUID, name and an isDeleted flag. Each
 * call binds its own LDAP connection and sends a paged subtree search carrying the show-deleted
 * controls. It feeds each response's cookie back into the same request until the server returns an
 * empty one. All pages are gathered into one list before returning, and the connection is disposed
 * when the call ends.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using WelbeRia.PowerSyncPro.Driver.Data;
using WelbeRia.PowerSyncPro.Driver.Data.SearchResults;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Import;

public class ActiveDirectoryDeletedObjectsDriverLocal : IActiveDirectoryDeletedObjectsDriverLocal
{
    private readonly IActiveDirectoryConnectionHelper _connectionHelper;

    public ActiveDirectoryDeletedObjectsDriverLocal(IActiveDirectoryConnectionHelper connectionHelper)
    {
        _connectionHelper = connectionHelper;
    }

    public IEnumerable<EntryObjectResult> ReturnDeletedResults(long nextObjectUsn,
        DirectoryConnectionData directoryConnectionData, string defaultNamingContext)
    {
        using var ldapConnection = _connectionHelper.CreateAndConfigureLdapConnection(directoryConnectionData);

        ldapConnection.Bind();

        // Tombstones live under this container; for a naming context of DC=a,DC=b the search base
        // becomes CN=Deleted Objects,DC=a,DC=b.
        string deletedObjectsSearchBase = $"CN=Deleted Objects,{defaultNamingContext}";

        var query = $"<USN_CHANGED>={nextObjectUsn}";

        var searchRequest = new SearchRequest(deletedObjectsSearchBase, query, SearchScope.Subtree,
            "*", "name", "isDeleted");
        // Without these controls the server hides deleted objects, so the search would return
        // nothing from this container.
        var showDeletedControl = new ShowDeletedControl();
        var showDeletedObjectsControl = new ShowDeletedObjectsControl();
        searchRequest.Controls.Add(showDeletedControl);
        searchRequest.Controls.Add(showDeletedObjectsControl);

        const int pageSize = 1000;

        PageResultRequestControl pageControl = new PageResultRequestControl(pageSize);
        searchRequest.Controls.Add(pageControl);

        int recordCount = 0;

        var returnResults = new List<EntryObjectResult>();

        while (true)
        {
            // Any response that is not a SearchResponse ends paging and returns only the pages
            // already gathered.
            if (ldapConnection.SendRequest(searchRequest) is not SearchResponse response)
                break;

            // You must find the PageResultResponseControl if you are using pages
            var pageResponse =
                response.Controls.FirstOrDefault(_ => _ is PageResultResponseControl) as PageResultResponseControl;

            recordCount += response.Entries.Count;

            foreach (SearchResultEntry result in response.Entries)
            {
                var objectGuidBytes = result.Attributes["objectGUID"][0] as byte[];
                var name = result.Attributes["name"][0]?.ToString() ?? string.Empty;
                // True only when isDeleted has a value that is boolean true or whose first value
                // reads TRUE in any case, e.g. "true"; a missing or empty attribute gives false.
                var isDeleted = result.Attributes.Contains("isDeleted") &&
                                result.Attributes["isDeleted"].Count > 0 && (result.Attributes["isDeleted"]
                                    .ContainsValue(true) || result.Attributes["isDeleted"][0].ToString()
                                    .Equals("TRUE", StringComparison.OrdinalIgnoreCase));

                var entryObjectResult = new EntryObjectResult
                    {
                        Name = name
                    };
                entryObjectResult.AddAttribute("objectGUID", objectGuidBytes);
                entryObjectResult.AddAttribute("name", name);
                entryObjectResult.AddAttribute("isDeleted", isDeleted);

                returnResults.Add(entryObjectResult);
            }

            // Check for cookie
            if (pageResponse.Cookie.Length == 0)
                break;

            // This page control object is already in searchRequest.Controls, so setting its cookie
            // makes the next SendRequest return the following page.
            pageControl.Cookie = pageResponse.Cookie;

        }

        return returnResults;
    }

    /// <summary>
    /// Nothing to release here, because the LDAP connection is scoped to each ReturnDeletedResults
    /// call.
    /// </summary>
    public void Dispose()
    {
    }
}
