/*
 * Lists the containers and organizational units under a directory context as DirectoryItem
 * records. ListItems resets the gateway to the given context, resolves the parent entry, and runs
 * a paged LDAP search that loads only four properties. Each result is converted to an item, while
 * results lacking a DN, GUID or canonical name are skipped and logged through the filter set by
 * SetFilter, if one was set. Dispose disposes the gateway.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace DirectorySync
{
    public class DirectoryContainerImporter : IDeletedObjectQuery, IContainerProvider, IItemQuery, IDisposable
    {
        #region Fields

        private readonly IDirectoryGateway _directoryGateway;
        /// <summary>
        /// Optional, and null until SetFilter is called; while null, invalid results are skipped
        /// without any warning.
        /// </summary>
        private ItemFilter? _filter;

        #endregion Fields

        #region Constructors

        public DirectoryContainerImporter(IDirectoryGateway directoryGateway)
        {
            _directoryGateway = directoryGateway;
        }

        #endregion Constructors

        #region Methods
        public void SetFilter(ItemFilter filter)
        {
            _filter = filter;
        }

        public IList<DirectoryItem> ListItems(DirectoryContext directoryContext)
        {
            // The reset comes before FindEntry so the parent entry is resolved against this
            // context.
            _directoryGateway.ResetContext(directoryContext);
            using var parentDirectoryEntry = _directoryGateway.FindEntry(directoryContext);

            using var search = new DirectorySearcher(parentDirectoryEntry);
            // Matches containers or organizational units, excluding any flagged
            // showInAdvancedViewOnly=TRUE.
            search.Filter = "(&(|(objectClass=container)(objectClass=organizationalUnit))(!(showInAdvancedViewOnly=TRUE)))";
            search.CacheResults = false;
            // A nonzero PageSize makes FindAll fetch results in pages of 1000 rather than stopping
            // at the server's size limit.
            search.PageSize = 1000;

            // We only want these properties to come back
            search.PropertiesToLoad.Add("objectGuid");
            search.PropertiesToLoad.Add("distinguishedName");
            search.PropertiesToLoad.Add("canonicalName");
            search.PropertiesToLoad.Add("name");
            
            var result = new List<DirectoryItem>();
            using var results = search.FindAll();
            foreach (SearchResult searchResult in results)
            {
                var distinguishedName = searchResult.GetFirstStringProperty("distinguishedName");
                var objectGuidBytes = searchResult.GetFirstBinaryProperty("objectGuid");
                // objectGuid comes back as raw bytes, which the Guid byte-array constructor reads
                // directly.
                Guid? objectGuid = objectGuidBytes is not null ? new Guid(objectGuidBytes) : null;
                var name = searchResult.GetFirstStringProperty("name");
                var canonicalPath = searchResult.GetFirstStringProperty("canonicalName");
                // The name is not checked, so an item may be created with a null name.
                if (string.IsNullOrWhiteSpace(distinguishedName) || objectGuid is null || string.IsNullOrEmpty(canonicalPath))
                {
                    _filter?.LogWarning("Container was not valid to import", $"DN: {distinguishedName}, Guid: {objectGuid}, Path: {searchResult.Path}");
                    continue;
                }
                var path = canonicalPath.GetParent();
                result.Add(new DirectoryItem(objectGuid.ToIdentifier(), name, path, canonicalPath, distinguishedName));
            }

            return result;
        }

        public void Dispose()
        {
            _directoryGateway?.Dispose();
        }

        #endregion Methods
    }
}
