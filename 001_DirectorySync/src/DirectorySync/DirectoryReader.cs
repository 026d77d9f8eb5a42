/*
 * Reads Active Directory objects incrementally, using update sequence numbers (USNs) as a
 * watermark. ReadDomainInfo takes the current highest committed USN and default naming context
 * from RootDSE. A caller's SyncOptions.LastHighestCommittedUsn then drives GetCreatedObjects and
 * GetChangedObjects. Both lazily run paged LDAP searches for each configured object type and yield
 * DeletedObject instances carrying the requested attribute values and, per attribute, the latest
 * USN taken from replication metadata. Multi-valued attributes that come back in ranges are
 * fetched page by page with extra base-scope searches. Every DirectoryEntry comes from the
 * injected gateway, which this reader disposes; metadata and range failures go to the optional
 * logger.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using WelbeRia.PowerSyncPro.Driver.Data;


namespace DirectorySync
{
    public class DirectoryReader : IDeletedObjectQuery, IActiveDirectoryService, IScopeContext, IDisposable
    {
        /// <summary>
        /// Source of every DirectoryEntry used here; Dispose disposes it, so the reader owns the
        /// gateway for its lifetime.
        /// </summary>
        private readonly IDirectoryGateway _gateway;
        /// <summary>
        /// Null until SetLogger is called; every use goes through ?. so errors are then neither
        /// logged nor rethrown.
        /// </summary>
        private ItemFilter _log;
        /// <summary>
        /// Built once per reader and reused for every metadata value, since constructing an
        /// XmlSerializer for a type is costly.
        /// </summary>
        readonly XmlSerializer _replAttributeMetaDataSerializer = new XmlSerializer(typeof(AttributeMetaData));
        readonly XmlSerializer _replValueMetaDataSerializer = new XmlSerializer(typeof(ValueMetaData));

        public DirectoryReader(IDirectoryGateway gateway)
        {
            this._gateway = gateway;
        }

        public void SetLogger(ItemFilter log)
        {
            this._log = log;
        }

        public void Dispose()
        {
            _gateway?.Dispose();
        }

        /// <summary>
        /// Get info about ActiveDirectory's state
        /// </summary>
        /// <param name="context">Context with which to connect</param>
        /// <returns>Info about ActiveDirectory's USN and root domain</returns>
        public AdInfo ReadDomainInfo(DirectoryContext context)
        {
            _gateway.ResetContext(context);

            var info = new AdInfo();

            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms684331(v=vs.85).aspx
            using (var rootDse = _gateway.FindEntry(context, "RootDSE"))
            {

                // Loads just these RootDSE attributes into the entry's property cache in one round
                // trip before Properties is read.
                rootDse.RefreshCache(new[] { "highestCommittedUSN", "defaultNamingContext", "schemaNamingContext" });
                var highestCommittedUsn = rootDse.Properties["highestCommittedUSN"].Value;
                // If the attribute is missing, HighestCommittedUsn keeps its default value;
                // Convert.ToInt64 accepts either a numeric or a string value.
                if (highestCommittedUsn != null)
                    info.HighestCommittedUsn = Convert.ToInt64(highestCommittedUsn);

                info.DefaultPartitionDistinquishedName = (string)rootDse.Properties["defaultNamingContext"].Value;
                

                return info;
            }
        }


        /// <summary>
        /// Yields objects that existed before the watermark and were modified after it. With
        /// LastHighestCommittedUsn = 5000 the filter is uSNChanged&gt;=5000 and
        /// uSNCreated&lt;=4999, so an object created at 5000 or later goes only to
        /// GetCreatedObjects. Nothing runs until the result is enumerated, and each enumeration
        /// repeats the searches.
        /// </summary>
        public IEnumerable<DeletedObject> GetChangedObjects(
            DirectoryContext context, string baseDn, SyncOptions options)
        {
            foreach (var objectType in options.ObjectTypeAttributes)
            {
                var (key, value) = objectType;
                var objectTypeName = key.GetDescription().ToLower();

                long minUsn = options.LastHighestCommittedUsn;

                string query;
                // Computer objects also carry the user objectClass in the AD schema, so they are
                // excluded from all other types and returned only when "computer" itself is
                // requested.
                if (!string.Equals(objectTypeName, "computer", StringComparison.OrdinalIgnoreCase))
                {
                    query =
                        $"(&(objectClass={objectTypeName})(!(objectClass=computer))(uSNChanged>={minUsn})(uSNCreated<={minUsn - 1}))";
                }
                else
                {
                    query =
                        $"(&(objectClass={objectTypeName})(uSNChanged>={minUsn})(uSNCreated<={minUsn - 1}))";
                }

                // A new root entry and searcher are made for each object type and disposed when
                // that type's results are exhausted or the caller stops enumerating early.
                using (var rootEntry = _gateway.FindEntry(context, baseDn))
                using (var objectSearcher = new DirectorySearcher())
                {
                    objectSearcher.SearchRoot = rootEntry;
                    objectSearcher.Filter = query;
                    // A non-zero PageSize makes the search paged, so matches beyond the server's
                    // size limit still arrive, 1000 at a time.
                    objectSearcher.PageSize = 1000;
                    objectSearcher.CacheResults = false;
                    objectSearcher.ExtendedDN = ExtendedDN.Standard;
                    objectSearcher.Asynchronous = true;

                    // only get the properties we need otherwise the AD cache will be destroyed
                    // https://msdn.microsoft.com/en-gb/library/aa772199(v=vs.85).aspx
                    // Scenario 2: Non-Cached Property Values

                    foreach (var property in value)
                        objectSearcher.PropertiesToLoad.Add(property);

                    // These are loaded on top of the configured attributes; name feeds
                    // GetIdentity.
                    objectSearcher.PropertiesToLoad.Add("distinguishedName");
                    objectSearcher.PropertiesToLoad.Add("name");
                    objectSearcher.PropertiesToLoad.Add("objectGuid");

                    // Both metadata attributes feed GetReplicationMetadata, which merges them into
                    // per-attribute latest USNs.
                    objectSearcher.PropertiesToLoad.Add("msDS-ReplAttributeMetaData");
                    objectSearcher.PropertiesToLoad.Add("msDS-ReplValueMetaData");

                    using (var foundObjects = objectSearcher.FindAll())
                    {
                        foreach (var foundObject in foundObjects)
                        {
                            var result = (SearchResult)foundObject;

                            var identity = GetIdentity(result);
                            var adObject = new DeletedObject(identity, result.Path, objectType.Key);
                            
                            // Values are copied for the configured attribute names only; the extra
                            // attributes loaded above are not stored on the object.
                            LoadMultiValuedProperties(value, adObject, result);

                            var replAttributeMetaDatas = adObject.ReplMetaData;

                            // The identity is passed where a distinguished name is expected, but
                            // it only appears in log entries.
                            replAttributeMetaDatas.AddRange(GetReplicationMetadata(result, minUsn, value, adObject.Identity));

                            yield return adObject;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first value of name; when name was not returned, the indexing throws and the
        /// ADsPath is used instead.
        /// </summary>
        private string GetIdentity(SearchResult result)
        {
            try
            {
                return result.Properties["name"][0].ToString();
            }
            catch (Exception)
            {
                return result.Path;
            }
        }

        /// <summary>
        /// Get objects created since the last synchronised USN
        /// </summary>
        /// <param name="context">Context with which to connect</param>
        /// <param name="baseDn">e.g.: "DC=example,DC=com"</param>
        /// <param name="options">Which object types and properties to fetch and from which USN</param>
        /// <returns>List of created AD objects</returns>
        public IEnumerable<DeletedObject> GetCreatedObjects(
            DirectoryContext context, string baseDn, SyncOptions options)
        {
            // Same per-type search as GetChangedObjects, but the filter uSNCreated>=minUsn selects
            // objects created at or after the watermark, whatever their uSNChanged is.
            foreach (var objectType in options.ObjectTypeAttributes)
            {
                var (key, value) = objectType;
                var objectTypeName = key.GetDescription().ToLower();

                long minUsn = options.LastHighestCommittedUsn;

                string query;
                if (!string.Equals(objectTypeName,"computer", StringComparison.OrdinalIgnoreCase))
                {
                    query =
                        $"(&(objectClass={objectTypeName})(!(objectClass=computer))(uSNCreated>={minUsn}))";
                }
                else
                {
                    query =
                        $"(&(objectClass={objectTypeName})(uSNCreated>={minUsn}))";
                }

                using (var rootEntry = _gateway.FindEntry(context, baseDn))
                using (var objectSearcher = new DirectorySearcher())
                {
                    objectSearcher.SearchRoot = rootEntry;
                    objectSearcher.Filter = query;
                    objectSearcher.PageSize = 1000;
                    objectSearcher.CacheResults = false;
                    objectSearcher.ExtendedDN = ExtendedDN.Standard;
                    objectSearcher.Asynchronous = true;

                    // only get the properties we need otherwise the AD cache will be destroyed
                    // https://msdn.microsoft.com/en-gb/library/aa772199(v=vs.85).aspx
                    // Scenario 2: Non-Cached Property Values

                    foreach (var property in value)
                        objectSearcher.PropertiesToLoad.Add(property);

                    // The Contains check stops distinguishedName from being added twice when it is
                    // already a configured attribute.
                    if (!objectSearcher.PropertiesToLoad.Contains("distinguishedName"))
                        objectSearcher.PropertiesToLoad.Add("distinguishedName"); 

                    // msDS-ReplValueMetaData is not requested here, so
                    // GetReplAttributeValueMetaDatas finds no plain key for it and contributes
                    // nothing for created objects.
                    objectSearcher.PropertiesToLoad.Add("msDS-ReplAttributeMetaData");
                    objectSearcher.PropertiesToLoad.Add("uSNChanged");

                    using (var foundObjects = objectSearcher.FindAll())
                    {
                        foreach (var foundObject in foundObjects)
                        {
                            var result = (SearchResult)foundObject;

                            var identity = GetIdentity(result);
                            var adObject = new DeletedObject(identity, result.Path, objectType.Key);

                            LoadMultiValuedProperties(value, adObject, result);

                            adObject.ReplMetaData.AddRange(GetReplicationMetadata(result, minUsn, value, adObject.Identity));
                            
                            yield return adObject;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies every configured attribute from the search result onto the object; names that are
        /// absent are skipped silently.
        /// </summary>
        private void LoadMultiValuedProperties(IList<string> value, DeletedObject adObject, SearchResult result)
        {
            foreach (var property in value)
            {
                SetObjectProperty(property, adObject, result);
            }
        }

        /// <summary>
        /// Stores all values of the attribute as an object array when it arrived under its plain
        /// name with at least one value. Otherwise it looks for a ranged variant of the name.
        /// </summary>
        private void SetObjectProperty(string attributeName, DeletedObject adObject, SearchResult result)
        {
            if (HasProperty(attributeName, result))
            {
                if (result.Properties[attributeName].Count > 0)
                {
                    var propertyValues = result.Properties[attributeName];
                    var values = new object[propertyValues.Count];
                    propertyValues.CopyTo(values, 0);
                    adObject.SetProperty(attributeName, values);
                    return;
                }
            }

            // A large multi-valued attribute can come back only under a name such as
            // "member;range=0-1499", with an empty or absent plain key.
            var rangedKeyName = result.Properties.PropertyNames
                .Cast<string>()
                .FirstOrDefault(z => z != attributeName && z.StartsWith($"{attributeName};range", StringComparison.OrdinalIgnoreCase));

            if (rangedKeyName == null)
                return;

            var rangedValues = result.Properties[rangedKeyName];
            var rangedCopy = new object[rangedValues.Count];
            rangedValues.CopyTo(rangedCopy, 0);
            // The values are stored under the ranged key name, not under attributeName, and only
            // the values in this result are kept; no further ranges are fetched here.
            adObject.SetProperty(rangedKeyName, rangedCopy);
        }

        /// <summary>
        /// Re-reads one property of a single object with a base-scope search on its path. It
        /// returns a new DeletedObject with the same identity and type, or null when the search
        /// finds nothing.
        /// </summary>
        public DeletedObject FindObject(
            DeletedObject adObject,
            DirectoryContext context,
            string property,
            string attributeName)
        {
            try
            {
                using (var objectSearcher = new DirectorySearcher(_gateway.FindEntry(context, adObject.Path))
                {
                    CacheResults = false,
                    ExtendedDN = ExtendedDN.Standard,
                    PageSize = 1000,
                    Asynchronous = true,
                    SearchScope = SearchScope.Base
                })
                {
                    objectSearcher.Filter = "(objectClass=*)";
                    // Clear makes the result carry only the requested property. That property may
                    // differ from attributeName, for example a range specifier, so
                    // SetObjectProperty can match the ranged key.
                    objectSearcher.PropertiesToLoad.Clear();
                    objectSearcher.PropertiesToLoad.Add(property);

                    var result = objectSearcher.FindOne();

                    if (result != null)
                    {
                        var foundObject = new DeletedObject(adObject.Identity, result.Path, adObject.ObjectType);
                        SetObjectProperty(attributeName, foundObject, result);
                        return foundObject;
                    }

                    return null;
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown with the property name in the message, keeping the
                // original as the inner exception.
                throw new Exception($"Property is: {property}. {e.Message}", e);
            }
        }

        /// <summary>
        /// Base-scope search on the entry behind an earlier result, loading one property (here a
        /// range specifier from GetRangedKeyDirect). It returns null when nothing is found, and any
        /// failure is wrapped with the property name.
        /// </summary>
        private SearchResult GetSearchResultFromPath(SearchResult entryResult, string property)
        {
            try
            {
                using (var objectSearcher = new DirectorySearcher(entryResult.GetDirectoryEntry()))
                {
                    objectSearcher.CacheResults = false;
                    objectSearcher.ExtendedDN = ExtendedDN.Standard;
                    objectSearcher.Filter = "(objectClass=*)";
                    objectSearcher.PageSize = 1000;
                    objectSearcher.Asynchronous = true;
                    objectSearcher.SearchScope = SearchScope.Base;
                    objectSearcher.PropertiesToLoad.Clear();
                    objectSearcher.PropertiesToLoad.Add(property);

                    var result = objectSearcher.FindOne();

                    return result;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Property is: {property}. {e.Message}", e);
            }
        }

        #region MetaData

        /// <summary>
        /// Each value of msDS-ReplAttributeMetaData is an XML fragment describing one attribute's
        /// replication state. Values that deserialize, have timeChanged &gt;= minUsn and name a
        /// requested attribute are kept; others are dropped.
        /// </summary>
        private IList<AttributeMetaData> GetReplAttributeMetaDatas(
            SearchResult result, long minUsn, IList<string> adProperties, string distinguishedName)
        {
            IList<AttributeMetaData> replicationAttributes = new List<AttributeMetaData>();

            // Only the plain key is checked, so metadata returned solely under a ranged name
            // yields an empty list.
            if (!result.Properties.Contains("msDS-ReplAttributeMetaData"))
                return replicationAttributes;

            foreach (var metaDataRaw in GetMultiValuedAttributeProperty(result, "msDS-ReplAttributeMetaData", distinguishedName))
            {
                if (metaDataRaw != null)
                {
                    try
                    {
                        using (var stringReader = new StringReader(metaDataRaw.ToString()))
                        {
                            // A malformed fragment or a non-numeric timeChanged throws here and is
                            // handled by the catch below, so one bad value does not stop the
                            // remaining ones.
                            var metaData = (AttributeMetaData)_replAttributeMetaDataSerializer.Deserialize(stringReader);

                            // it's important to inspect the USNs returned
                            // even if we've supplied a USN criterion in the search query
                            // because Active Directory USNs are not identical across DCs

                            // https://msdn.microsoft.com/en-us/library/ms677626(v=vs.85).aspx

                            if (long.Parse(metaData.timeChanged) >= minUsn)
                            {
                                // Attribute names are matched case-insensitively against the
                                // configured list, which also drops metadata for the always-loaded
                                // extra attributes unless they were configured.
                                if (adProperties.Contains(metaData.PropName, StringComparer.OrdinalIgnoreCase))
                                {
                                    replicationAttributes.Add(metaData);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The failing raw value is logged with the object's path and then skipped.
                        _log?.WriteError(
                            "Failed parse msDS-ReplAttributeMetaData",
                            result.Path,
                            "Value: \"" + metaDataRaw + "\" Error:" + e.Message, e);
                    }
                }
            }

            return replicationAttributes;
        }
        /// <summary>
        /// Same filtering as GetReplAttributeMetaDatas, applied to per-value metadata from
        /// msDS-ReplValueMetaData, with its text escaped before it is parsed as XML.
        /// </summary>
        private IList<ValueMetaData> GetReplAttributeValueMetaDatas(
           SearchResult result, long minUsn, IList<string> adProperties, string distinguishedName)
        {
            IList<ValueMetaData> replicationAttributes = new List<ValueMetaData>();

            if (!result.Properties.Contains("msDS-ReplValueMetaData"))
                return replicationAttributes;

            foreach (var metaDataRaw in GetMultiValuedAttributeProperty(result, "msDS-ReplValueMetaData", distinguishedName))
            {
                if (metaDataRaw != null)
                {
                    try
                    {
                        // Backslash-escaped characters are turned into XML entities. "&" goes
                        // first so that the entities added by later replacements are not escaped
                        // again. Example: a\<b & c becomes a\<b &amp; c, then a&lt;b &amp; c; with
                        // "&" last, &lt; would become &amp;lt;.
                        var sanitizedMetaData = metaDataRaw.ToString()
                                .Replace("&", "&amp;") // must be first to not replace the other 
                                .Replace(@"\>", "&gt;")
                                .Replace(@"\<", "&lt;")
                                .Replace(@"\""", "&quot;")
                                .Replace(@"\'", "&apos;")
                            ;

                        using (var stringReader = new StringReader(sanitizedMetaData))
                        {
                            var metaData =
                                (ValueMetaData)_replValueMetaDataSerializer.Deserialize(stringReader);

                            // it's important to inspect the USNs returned
                            // even if we've supplied a USN criterion in the search query
                            // because Active Directory USNs are not identical across DCs

                            // https://msdn.microsoft.com/en-us/library/ms677626(v=vs.85).aspx

                            if (long.Parse(metaData.timeChanged) >= minUsn)
                            {
                                if (adProperties.Contains(metaData.PropName, StringComparer.OrdinalIgnoreCase))
                                {
                                    replicationAttributes.Add(metaData);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are logged against the identity passed in, and the value is
                        // skipped.
                        _log?.WriteError(
                            "Failed parse msDS-ReplAttributeMetaData",
                            distinguishedName,
                            "Value: \"" + metaDataRaw + "\" Error:" + e.Message, e);
                    }
                }
            }

            return replicationAttributes;
        }
        
        /// <summary>
        /// Merges attribute and value metadata into one AttributeVersion per property name,
        /// case-insensitive, keeping the highest USN. Example: member seen at 5200 in attribute
        /// metadata and at 5300 and 5250 in value metadata ends at 5300.
        /// </summary>
        private ICollection<AttributeVersion> GetReplicationMetadata(
            SearchResult result,
            long minUsn,
            IList<string> adProperties, string distinguishedName)
        {

            var replAttributeMetaDatas = GetReplAttributeMetaDatas(result, minUsn, adProperties, distinguishedName);

            var replicationMetadataList = new Dictionary<string, AttributeVersion>(StringComparer.OrdinalIgnoreCase);
            foreach (var replAttributeMetaData in replAttributeMetaDatas)
            {
                // TryParse drops entries whose timeChanged is not a number instead of throwing.
                if(long.TryParse(replAttributeMetaData.timeChanged, out long timeChanged))
                {
                    // A repeated name only raises the stored USN and never lowers it.
                    if (replicationMetadataList.TryGetValue(replAttributeMetaData.PropName, out AttributeVersion replicationMetadata))
                    {
                        if (timeChanged > replicationMetadata.LastUsnChanged)
                        {
                            replicationMetadata.LastUsnChanged = timeChanged;
                        }
                    }
                    else
                    {
                        replicationMetadataList.Add(replAttributeMetaData.PropName, new AttributeVersion(replAttributeMetaData.PropName, timeChanged));
                    }
                }
            }


            var replAttributeValueMetaDatas = GetReplAttributeValueMetaDatas(result, minUsn, adProperties, distinguishedName);
            foreach (var replAttributeMetaData in replAttributeValueMetaDatas)
            {
                if (long.TryParse(replAttributeMetaData.timeChanged, out long timeChanged))
                {
                    if (replicationMetadataList.TryGetValue(replAttributeMetaData.PropName,
                        out AttributeVersion replicationMetadata))
                    {
                        if (timeChanged > replicationMetadata.LastUsnChanged)
                        {
                            replicationMetadata.LastUsnChanged = timeChanged;
                        }
                    }
                    else
                    {
                        replicationMetadataList.Add(replAttributeMetaData.PropName,
                            new AttributeVersion(replAttributeMetaData.PropName, timeChanged));
                    }
                }
            }

            // The dictionary's value collection is returned directly; callers add its items to
            // ReplMetaData.
            return replicationMetadataList.Values;
        }
        
        #endregion MetaData

        /// <summary>
        /// Collects every value of a multi-valued attribute as strings, following range retrieval
        /// when the server split the values across pages.
        /// </summary>
        private List<string> GetMultiValuedAttributeProperty(SearchResult result, string propertyName, string distinguishedName)
        {
            var values = new List<string>();

            if (result.Properties.Contains(propertyName))
            {
                foreach (var value in result.Properties[propertyName])
                {
                    if (value != null)
                    {
                        values.Add(value.ToString());
                    }
                }
            }

            // A ranged name has the form "name;range=0-1499", with the first page of values under
            // it.
            var rangedKeyName = result.Properties.PropertyNames
                .Cast<string>()
                .FirstOrDefault(z => z.StartsWith($"{propertyName};range", StringComparison.OrdinalIgnoreCase));

            // Some attributes will have ranged results when you call .Properties.PropertyNames. 
            // This is a fixed amount of elements based on the Active Directory setting MaxValRange. 
            if (rangedKeyName == null)
                return values;

            try
            {
                // When the upper bound cannot be parsed, 999 is used as the last index already
                // received.
                int indexToSkip = RangedAttributeParser.ParseRangeUpperBound(rangedKeyName)
                    .GetValueOrDefault(999); // this value is the maximum ranged element or the number of remaining elements
                // The next request starts after the last received index: "range=0-1499" gives
                // 1500.
                indexToSkip = indexToSkip + 1;

                foreach (var value in result.Properties[rangedKeyName])
                {
                    if (value != null)
                    {
                        values.Add(value.ToString());
                    }
                }

                // The remaining pages are fetched lazily. Because enumeration happens inside this
                // try, a failing follow-up search is logged and the values collected so far are
                // still returned.
                if (indexToSkip > 0)
                {
                    // We extract the number from the last value of the attribute and keep querying until we hit the end of the loop which we assume is the end of the set.
                    foreach (var value in GetRangedKeyDirect(result, propertyName, indexToSkip))
                    {
                        if (value != null)
                        {
                            values.Add(value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Range errors are logged and swallowed; the caller gets a partial list.
                _log?.WriteError($"Error loading ranged values for attribute {propertyName}", distinguishedName, ex.Message, ex);
            }

            return values;
        }

        /// <summary>
        /// Requests "name;range=start-*" again and again, yielding each page's values. It stops
        /// when no returned key starts with the attribute name or the returned range has no
        /// parseable upper bound.
        /// </summary>
        private IEnumerable<string> GetRangedKeyDirect(SearchResult result, string propertyName, int startIndex)
        {
            while (true)
            {
                // "-*" asks the server for as many values as it allows from startIndex onward.
                var rangedProperty = $"{propertyName};range={startIndex}-*";
                var rangedResult = GetSearchResultFromPath(result, rangedProperty);

                // The key is matched by prefix because the server answers with the actual range it
                // returned, for example "name;range=1500-2999".
                var rangedKeyName = rangedResult.Properties.PropertyNames
                    .Cast<string>()
                    .FirstOrDefault(z => z.StartsWith(propertyName, StringComparison.OrdinalIgnoreCase));

                if (rangedKeyName == null)
                    yield break;

                foreach (var value in rangedResult.Properties[rangedKeyName])
                {
                    yield return value.ToString();
                }

                var upperBound = RangedAttributeParser.ParseRangeUpperBound(rangedKeyName);
                if (!upperBound.HasValue)
                    yield break;

                // The next request starts at the returned upper bound.
                startIndex = upperBound.Value;
            }
        }

        /// <summary>
        /// True when the result is non-null and its indexer returns a non-null collection for the
        /// name; emptiness is checked separately by SetObjectProperty.
        /// </summary>
        private bool HasProperty(string attributeName, SearchResult result)
        {
            return result?.Properties[attributeName] != null;
        }
    }
}
