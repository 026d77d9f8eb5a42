/*
 * Reads directory schema and domain metadata over LDAP through an injected gateway. ReadValues
 * loads the non-deleted attributeSchema and all classSchema objects under the schema naming
 * context, walks each object type's class hierarchy to collect its attributes, and maps each
 * attribute's syntax to a type name. OpenEntry gathers RootDSE values, the domain SID, domain
 * names, Exchange details and recycle-bin state into a DomainInfo. ReadAttributes then uses that
 * DomainInfo's USN window and Exchange version to list changed address book containers.
 * ReadValues, ReadAttributes and OpenEntry each start by calling ResetContext on the gateway, and
 * several lookups log failures through the optional logger set by Accept and return null instead
 * of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Text;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace DirectorySync;

public class DirectorySchemaReader : IDeletedObjectQuery, IDomainInfoSource, ISearchSession, IDisposable
{
    /// <summary>
    /// Gateway that resolves entries for a DirectoryContext; this reader disposes it in Dispose, so
    /// callers hand over ownership.
    /// </summary>
    private readonly IDirectoryGateway _connection;
    /// <summary>
    /// Optional logger; while it is null, the lookups that catch exceptions still return null but
    /// report nothing.
    /// </summary>
    private ILogger? _progress;

    public DirectorySchemaReader(IDirectoryGateway connection)
    {
        _connection = connection;
    }

    public void Dispose()
    {
        _connection?.Dispose();
    }

    public void Accept(ILogger progress)
    {
        this._progress = progress;
    }

    /// <summary>
    /// The attribute and class dictionaries are fully read before the finally block disposes the
    /// schema entry, so the lazily built sequence this returns only reads in-memory data and stays
    /// usable after the method exits.
    /// </summary>
    public IEnumerable<AttributeValue> ReadValues(DirectoryContext connectionConfig, DomainInfo domainInfo)
    {
        _connection.ResetContext(connectionConfig);
        // Names that stay in the output even when the schema marks them systemOnly; GetDefinitions
        // matches them case-insensitively.
        var defaultAttributes = new HashSet<string>(new[]
        {
            "distinguishedName",
            "name",
            "msds-azobjectguid",
            "objectguid",
            "objectsid",
            "objectclass"
        });
        var schemaDn = (string)GetRootDSE(connectionConfig).Properties["schemaNamingContext"].Value;
        DirectoryEntry schema = _connection.FindEntry(connectionConfig, schemaDn);
        try
        {
            var attributeSchemas = ReadAttributeSchemas(schema);
            var classAttributes = GetClassAttributes(schema);

            // Each object type adds one deferred GetDefinitions sequence, so an attribute shared
            // by several types appears once per type, tagged with that type.
            var attributeValues = Enumerable.Empty<AttributeValue>();
            foreach (var classAttribute in classAttributes)
            {
                attributeValues = attributeValues.Concat(GetDefinitions(
                    attributes: attributeSchemas,
                    attributeNames: classAttribute.Value,
                    defaultAttributes: defaultAttributes,
                    type: classAttribute.Key));
            }

            return attributeValues;
        }
        finally
        {
            schema?.Dispose();
        }
    }

    /// <summary>
    /// Yields one AttributeValue per listed attribute name that survives the filters below; names
    /// with no schema entry, such as ones excluded by the deleted-object filter, are skipped.
    /// </summary>
    private IEnumerable<AttributeValue> GetDefinitions(
        Dictionary<string, AttributeSchema> attributes,
        IEnumerable<string> attributeNames,
        HashSet<string> defaultAttributes,
        ObjectType type)
    {
        foreach (var attributeName in attributeNames)
        {
            if (!attributes.TryGetValue(attributeName, out var attributeSchema))
            {
                continue;
            }

            var isLink = false;
            var dataType = GetDataType(attributeSchema.AttributeSyntax, attributeSchema.OmSyntax,
                attributeSchema.OmObjectClass, attributeSchema.RangeUpper, attributeName);
            // GetDataType applies its name overrides after syntax mapping, so an attribute such as
            // objectClass or member stays in the output even when its syntax maps to "ignore".
            if (StringComparer.CurrentCultureIgnoreCase.Equals(dataType, "ignore"))
            {
                continue;
            }

            // Any non-empty linkid marks the attribute as a link attribute.
            if (!string.IsNullOrEmpty(attributeSchema.LinkId))
            {
                isLink = true;
                if (Convert.ToInt32(attributeSchema.LinkId) % 2 == 2)
                {
                    continue;
                }
            }

            if (!string.IsNullOrEmpty(attributeSchema.SystemFlags))
            {
                // An attribute whose systemFlags value has the bit with value 4 set is left out.
                if ((Convert.ToInt32(attributeSchema.SystemFlags) & 4) == 4)
                {
                    continue;
                }
            }

            // systemOnly attributes are dropped unless they are in the default set; those kept are
            // reported with IsReadOnly true.
            if (attributeSchema.SystemOnly
                && !defaultAttributes.Contains(attributeName, StringComparer.CurrentCultureIgnoreCase))
            {
                continue;
            }

            yield return new AttributeValue
            {
                Name = attributeName,
                DataType = dataType,
                IsReadOnly = attributeSchema.SystemOnly,
                IsLink = isLink,
                IsSingleValued = attributeSchema.IsSingleValued,
                ObjectType = type
            };
        }
    }

    /// <summary>
    /// Returns the MapSyntax type name, widens "string" to "text" by size, then lets fixed
    /// attribute names override the result; later checks win, so the order of the blocks below
    /// matters.
    /// </summary>
    private static string GetDataType(
        string attributeSyntax,
        string omSyntax,
        string omObjectClass,
        int? rangeUpper,
        string attrName)
    {
        var key = $"{attributeSyntax}:{omSyntax}:{omObjectClass}";
        // Syntax keys that stay "string" at any size; other string syntaxes become "text" when
        // rangeUpper is missing or above 1200.
        var systemIncludedAttributes = new[]
        {
            "2.5.5.17:4:",
            "2.5.5.4:20:",
        };
        // Attribute names forced to the "guid" type.
        var systemExcludedAttributes = new[]
        {
            "msDS-AzObjectGuid",
            "mS-DS-ConsistencyGuid",
            "objectGUID",
            "controlAccessRights",
            "mSMQDigests",
        };
        var result = MapSyntax(attributeSyntax, omSyntax, omObjectClass);
        if (result != null
            && StringComparer.CurrentCultureIgnoreCase.Equals(result, "string"))
        {
            if (!systemIncludedAttributes.Contains(key, StringComparer.CurrentCultureIgnoreCase)
                && rangeUpper is null or > 1200)
            {
                result = "text";
            }
        }

        // With no name, only the syntax-based result applies; this return also keeps the Trim
        // calls below from running on null.
        if (attrName == null)
        {
            return result;
        }

        if (StringComparer.CurrentCultureIgnoreCase.Equals(attrName.Trim(), "distinguishedName") ||
            StringComparer.CurrentCultureIgnoreCase.Equals(attrName.Trim(), "showInAddressBook"))
        {
            result = "text";
        }

        if (StringComparer.CurrentCultureIgnoreCase.Equals(attrName.Trim(), "objectClass"))
        {
            result = "string";
        }

        if (StringComparer.CurrentCultureIgnoreCase.Equals(attrName.Trim(), "objectCategory"))
        {
            result = "string";
        }

        if (attrName != null)
        {
            // Unlike the other name checks, this one compares the untrimmed name.
            if (systemExcludedAttributes.Contains(attrName,
                    StringComparer.CurrentCultureIgnoreCase))
            {
                result = "guid";
            }
        }

        // Checked last, so "member" always ends as "memberuid".
        if (StringComparer.CurrentCultureIgnoreCase.Equals(attrName.Trim(), "member"))
        {
            result = "memberuid";
        }

        return result;
    }

    private static string MapSyntax(string attributeSyntax, string omSyntax, string omObjectClass)
    {
        var key = $"{attributeSyntax}:{omSyntax}:{omObjectClass}";
        switch (key)
        {
            case "2.5.5.8:1:":
                return "bit";
            case "2.5.5.9:2:":
            case "2.5.5.9:10:":
                return "int";
            case "2.5.5.16:65:":
                return "bigint";
            case "2.5.5.3:27:":
            case "2.5.5.4:20:":
            case "2.5.5.5:19:":
            case "2.5.5.6:18:":
            case "2.5.5.17:4:":
            case "2.5.5.12:64:":
                return "string";
            case "2.5.5.10:4:":
                return "binary";
            case "2.5.5.11:23:":
            case "2.5.5.11:24:":
                return "datetime";
            case "2.5.5.7:127:56060102050B1D":
            case "2.5.5.1:127:2B0C0287731C00854A":
                return "objectlink";
            default:
                return "ignore";
        }
    }

    /// <summary>
    /// Maps each ObjectType except config to the set of attribute names its schema class and all of
    /// its superclasses and auxiliary classes may or must contain; a type whose lowercased enum
    /// name is not an exact ldapDisplayName key gets no entry.
    /// </summary>
    private Dictionary<ObjectType, IEnumerable<string>> GetClassAttributes(DirectoryEntry schema)
    {
        var classes = new Dictionary<ObjectType, IEnumerable<string>>();
        var classInheritance = ReadClassSchemas(schema);
        foreach (ObjectType objectType in Enum.GetValues(typeof(ObjectType)))
        {
            if (objectType == ObjectType.config)
            {
                continue;
            }

            var schemaAttributes = new HashSet<string>();
            if (classInheritance.TryGetValue(objectType.ToString().ToLower(),
                    out var inheritance))
            {
                // Depth-first walk with an explicit stack; a class reached through more than one
                // path is visited again, and the HashSet absorbs the repeated attribute names.
                var toVisit = new Stack<ClassSchema>();
                toVisit.Push(inheritance);

                while (toVisit.Count > 0)
                {
                    var current = toVisit.Pop();
                    foreach (var attribute in current.Attributes)
                    {
                        schemaAttributes.Add(attribute);
                    }

                    foreach (var parentName in current.SubClassOf)
                    {
                        // Every parent or auxiliary class named here must exist in the dictionary,
                        // otherwise the indexer throws KeyNotFoundException and the whole read
                        // fails.
                        toVisit.Push(classInheritance[parentName]);
                    }

                    foreach (var parentName in current.SystemAuxiliaryClass)
                    {
                        toVisit.Push(classInheritance[parentName]);
                    }

                    foreach (var parentName in current.AuxiliaryClass)
                    {
                        toVisit.Push(classInheritance[parentName]);
                    }
                }

                classes[objectType] = schemaAttributes;
            }
        }

        return classes;
    }

    /// <summary>
    /// Returns every classSchema object keyed by its ldapDisplayName, with parent, auxiliary and
    /// contained-attribute names; a repeated name keeps the later result.
    /// </summary>
    private static Dictionary<string, ClassSchema> ReadClassSchemas(DirectoryEntry schema)
    {
        using var searcher = new DirectorySearcher
        {
            SearchRoot = schema,
            Filter = "(objectClass=classSchema)",
            PageSize = 1000
        };
        searcher.PropertiesToLoad.Add("subClassOf");
        searcher.PropertiesToLoad.Add("auxiliaryClass");
        searcher.PropertiesToLoad.Add("systemAuxiliaryClass");
        searcher.PropertiesToLoad.Add("MayContain");
        searcher.PropertiesToLoad.Add("MustContain");
        searcher.PropertiesToLoad.Add("systemMayContain");
        searcher.PropertiesToLoad.Add("systemMustContain");
        searcher.PropertiesToLoad.Add("ldapdisplayname");
        searcher.CacheResults = false;

        using var resultValues = searcher.FindAll();
        var classSchemas = new Dictionary<string, ClassSchema>();
        foreach (SearchResult resultValue in resultValues)
        {
            var classSchema = new ClassSchema
            {
                Name = resultValue.Properties["ldapdisplayname"][0] as string
            };
            // The class's own name is excluded from its parent lists; a class whose subClassOf
            // names itself would otherwise be pushed again on each pop and the walk in
            // GetClassAttributes would never end.
            AddValues(resultValue.Properties["subClassOf"], classSchema.Name, classSchema.SubClassOf);
            AddValues(resultValue.Properties["auxiliaryClass"], classSchema.Name, classSchema.AuxiliaryClass);
            AddValues(resultValue.Properties["systemAuxiliaryClass"], classSchema.Name, classSchema.SystemAuxiliaryClass);
            // All four may/must lists merge into one HashSet, so a name present in several lists
            // is kept once.
            AddValues(resultValue.Properties["MayContain"], null, classSchema.Attributes);
            AddValues(resultValue.Properties["systemMayContain"], null, classSchema.Attributes);
            AddValues(resultValue.Properties["systemMustContain"], null, classSchema.Attributes);
            AddValues(resultValue.Properties["MustContain"], null, classSchema.Attributes);
            classSchemas[classSchema.Name] = classSchema;
        }

        return classSchemas;
    }

    /// <summary>
    /// Copies the string values into target, skipping non-string values and any value equal to
    /// excludedValue; a null excludedValue excludes nothing, since only strings are compared.
    /// </summary>
    private static void AddValues(ResultPropertyValueCollection values, string? excludedValue, ICollection<string> target)
    {
        foreach (var value in values)
        {
            var text = value as string;
            if (text != null)
            {
                if (text != excludedValue)
                {
                    target.Add(text);
                }
            }
        }
    }

    /// <summary>
    /// Returns the non-deleted attributeSchema objects keyed by ldapDisplayName with the syntax,
    /// size, link, flag and single-valued data GetDefinitions and GetDataType need.
    /// </summary>
    private static Dictionary<string, AttributeSchema> ReadAttributeSchemas(DirectoryEntry schema)
    {
        using var searcher = new DirectorySearcher
        {
            SearchRoot = schema,
            PageSize = 1000,
            Filter = "(&(objectClass=attributeSchema)(!(isDeleted=TRUE)))",
            CacheResults = false
        };
        searcher.PropertiesToLoad.AddRange(new[]
        {
            "ldapdisplayname",
            "omobjectclass",
            "omsyntax",
            "attributesyntax",
            "rangeupper",
            "linkid",
            "systemflags",
            "systemonly",
            "issinglevalued",
        });

        using var resultValues = searcher.FindAll();
        var attributeSchemas = new Dictionary<string, AttributeSchema>();
        foreach (SearchResult resultValue in resultValues)
        {
            // omobjectclass is read through the binary helper and turned into a string, which is
            // the form the MapSyntax keys compare against.
            var omObjectClass = LdapExtensions.GetFirstStringFromBinaryProperty(resultValue, "omobjectclass");
            var omSyntax = LdapExtensions.GetFirstStringProperty(resultValue, "omsyntax");
            var attributeSyntax = LdapExtensions.GetFirstStringProperty(resultValue, "attributesyntax");
            var rangeUpperText = LdapExtensions.GetFirstStringProperty(resultValue, "rangeupper");
            var linkId = LdapExtensions.GetFirstStringProperty(resultValue, "linkid");
            var systemFlags = LdapExtensions.GetFirstStringProperty(resultValue, "systemflags");
            var systemOnly = LdapExtensions.GetFirstBoolProperty(resultValue, "systemonly");
            var isSingleValued = LdapExtensions.GetFirstBoolProperty(resultValue, "issinglevalued");
            var ldapDisplayName = LdapExtensions.GetFirstStringProperty(resultValue, "ldapdisplayname");
            // Absent or empty rangeupper stays null, which GetDataType treats like a value above
            // 1200.
            int? rangeUpper = null;
            if (!string.IsNullOrEmpty(rangeUpperText))
            {
                rangeUpper = Convert.ToInt32(rangeUpperText);
            }

            attributeSchemas[ldapDisplayName] = new AttributeSchema
            {
                AttributeSyntax = attributeSyntax,
                IsSingleValued = isSingleValued,
                LinkId = linkId,
                OmObjectClass = omObjectClass,
                OmSyntax = omSyntax,
                RangeUpper = rangeUpper,
                SystemFlags = systemFlags,
                SystemOnly = systemOnly,
                LdapDisplayName = ldapDisplayName
            };
        }

        return attributeSchemas;
    }

    /// <summary>
    /// Returns Exchange address book containers with a query filter whose uSNChanged falls in the
    /// window after the last sync; a DomainInfo without an Exchange schema version yields an empty
    /// list without any search.
    /// </summary>
    public IEnumerable<AddressListEntry> ReadAttributes(DirectoryContext connectionConfig, DomainInfo domainInfo)
    {
        _connection.ResetContext(connectionConfig);
        var addressBooks = new List<AddressListEntry>();

        if (!domainInfo.ExchangeSchemaVersion.HasValue)
        {
            return addressBooks;
        }

        var configurationNamingContext = (string)GetRootDSE(connectionConfig).Properties["configurationNamingContext"].Value;
        using var searcher = new DirectorySearcher
        {
            SearchRoot = _connection.FindEntry(connectionConfig, configurationNamingContext),
            SearchScope = System.DirectoryServices.SearchScope.Subtree
        };
        // The window starts one past LastSyncUsn so objects already seen are not read again: with
        // LastSyncUsn 1000 and HighestCommittedUsn 1500, USNs 1001 through 1500 match.
        searcher.Filter = $"(&(objectClass=addressBookContainer)(msExchQueryFilter=*)(uSNChanged>={domainInfo.LastSyncUsn + 1})(uSNChanged<={domainInfo.HighestCommittedUsn}))";
        searcher.PropertiesToLoad.Add("objectGUID");
        searcher.PropertiesToLoad.Add("Name");
        searcher.PropertiesToLoad.Add("DisplayName");
        searcher.PropertiesToLoad.Add("msExchQueryFilter");
        searcher.PropertiesToLoad.Add("msExchSystemAddressList");
        searcher.PropertiesToLoad.Add("distinguishedName");

        searcher.PageSize = 1000;
        searcher.CacheResults = false;
        using var resultValues = searcher.FindAll();
        foreach (SearchResult resultValue in resultValues)
        {
            // A result without objectGUID throws InvalidOperationException and stops the whole
            // read; the GUID bytes are turned into the Guid string form.
            addressBooks.Add(new AddressListEntry
            {
                Guid = new Guid(LdapExtensions.GetFirstBinaryProperty(resultValue, "objectGUID") ?? throw new InvalidOperationException()).ToString(),
                Name = LdapExtensions.GetFirstStringProperty(resultValue, "Name"),
                DisplayName = LdapExtensions.GetFirstStringProperty(resultValue, "DisplayName"),
                MsExchQueryFilter = LdapExtensions.GetFirstStringProperty(resultValue, "msExchQueryFilter"),
                MsExchSystemAddressList = LdapExtensions.GetFirstBoolProperty(resultValue, "msExchSystemAddressList"),
                DistinguishedName = LdapExtensions.GetFirstStringProperty(resultValue, "distinguishedName")
            });
        }

        return addressBooks;
    }

    /// <summary>
    /// Collects domain metadata from RootDSE and helper lookups; the RootDSE entry is disposed when
    /// the method returns.
    /// </summary>
    public DomainInfo OpenEntry(DirectoryContext connectionConfig)
    {
        _connection.ResetContext(connectionConfig);

        using var ds = GetRootDSE(connectionConfig);
        var schemaNamingContext = (string)ds.Properties["schemaNamingContext"].Value;
        var configurationNamingContext = (string)ds.Properties["configurationNamingContext"].Value;
        var currentLocalHighestCommittedUsn = ds.Properties["highestCommittedUSN"].Value;

        var exchangeSchemaVersion = GetExchangeSchemaVersion(connectionConfig, schemaNamingContext);
        var domainSid = GetDomainSid(connectionConfig);
        var domainName = GetDomainName(ds, connectionConfig);
        var directoryDetail = new DomainInfo
        {
            HighestCommittedUsn = currentLocalHighestCommittedUsn == null
                ? 0
                : Convert.ToInt64(currentLocalHighestCommittedUsn),
            ExchangeSchemaVersion = exchangeSchemaVersion,
            ExchangeOrganization = exchangeSchemaVersion.HasValue
                ? GetExchangeOrganization(connectionConfig, configurationNamingContext)
                : null,
            RetentionDays = 0,
            RecycleBinEnabled = GetRecycleBinState(connectionConfig, configurationNamingContext)
        };
        // Failed SID and domain-name lookups fall back to values from the context.
        directoryDetail.DomainSid = domainSid ?? connectionConfig.DomainSid;
        directoryDetail.DomainName = domainName ?? connectionConfig.Hostname;
        directoryDetail.DefaultNamingContext = (string)ds.Properties["defaultNamingContext"].Value;
        // Receives the looked-up domain name, not the Hostname fallback, so a failed name lookup
        // leads to a logged error and a null NetBIOS name.
        directoryDetail.NetBiosName = GetNetBIOSName(connectionConfig, configurationNamingContext, domainName);
        return directoryDetail;
    }

    /// <summary>
    /// Finds the NetBIOS name by searching directly under CN=Partitions for the crossRef whose
    /// nCName matches the DNS name turned into a DN; every failure is logged and returns null.
    /// </summary>
    private string? GetNetBIOSName(DirectoryContext connectionConfig, string configurationNamingContext, string? dnsName)
    {
        try
        {
            if (string.IsNullOrEmpty(dnsName))
            {
                _progress?.LogError("Can't set Short Domain Name (NetBIOS name) because domain FQDN is not provided for directory '" + connectionConfig.Hostname + "'", string.Empty, string.Empty, null);
                return null;
            }

            // Example: "a.b" becomes "DC=a,DC=b,", and TrimEnd removes the trailing comma to give
            // "DC=a,DC=b".
            var domainDn = dnsName.Split('.')
                .Aggregate(string.Empty, (acc, dnsDomainNamePart) => acc + "DC=" + dnsDomainNamePart + ",")
                .TrimEnd(',');
            var filter = "(&(nCName=" + EscapeFilterValue(domainDn) + ")(netbiosname=*))";

            using var searcher = new DirectorySearcher
            {
                SearchRoot = _connection.FindEntry(connectionConfig, "CN=Partitions," + configurationNamingContext),
                SearchScope = System.DirectoryServices.SearchScope.OneLevel,
                Filter = filter,
            };
            searcher.PropertiesToLoad.Add("netbiosname");

            var result = searcher.FindOne();

            if (result == null)
            {
                _progress?.LogError("Can't find Short Domain Name (NetBIOS name) for directory " + connectionConfig.Hostname, string.Empty, string.Empty, null);
                return null;
            }

            return result.Properties["netbiosname"][0] as string;
        }
        catch (Exception exception)
        {
            _progress?.LogError("Error retrieving Short Domain Name (NetBIOS name) for directory " + connectionConfig.Hostname, string.Empty, exception.Message, exception);
            return null;
        }
    }

    /// <summary>
    /// Escapes the characters that are special in LDAP search filters as a backslash and two hex
    /// digits, so "a*b" becomes "a\2ab" and the value cannot change the filter's structure.
    /// </summary>
    private static string EscapeFilterValue(string value)
    {
        var builder = new StringBuilder();
        foreach (var character in value)
        {
            switch (character)
            {
                case '\\':
                    builder.Append("\\5c");
                    break;
                case '*':
                    builder.Append("\\2a");
                    break;
                case '(':
                    builder.Append("\\28");
                    break;
                case ')':
                    builder.Append("\\29");
                    break;
                case '\0':
                    builder.Append("\\00");
                    break;
                default:
                    builder.Append(character);
                    break;
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Loads only the listed RootDSE attributes into the entry's cache; callers read them through
    /// Properties and own the returned entry.
    /// </summary>
    private DirectoryEntry GetRootDSE(DirectoryContext connectionConfig)
    {
        var rootDse = _connection.FindEntry(connectionConfig, "RootDSE");
        rootDse.RefreshCache(new[]
        {
            "highestCommittedUSN",
            "configurationNamingContext",
            "schemaNamingContext",
            "dnsHostName",
            "defaultNamingContext",
        });
        return rootDse;
    }

    /// <summary>
    /// Takes the domain as everything after the first dot of the server's dnsHostName, so
    /// "host.a.b" gives "a.b"; a name without a dot gives IndexOf -1 and the whole name is
    /// returned.
    /// </summary>
    private string? GetDomainName(DirectoryEntry rootDse, DirectoryContext connectionConfig)
    {
        try
        {
            var dnsHostName = rootDse.Properties["dnsHostName"].Value as string;
            if (dnsHostName is null)
            {
                return connectionConfig.Hostname;
            }

            return dnsHostName.Substring(dnsHostName.IndexOf('.') + 1);
        }
        catch (Exception exception)
        {
            _progress?.LogError("Error reading domain name", string.Empty, exception.Message, exception);
            return null;
        }
    }

    /// <summary>
    /// Reads ObjectSid from the entry FindEntry returns without a path and gives its SDDL string
    /// form; any failure is logged and returns null so OpenEntry can use the context's DomainSid.
    /// </summary>
    private string? GetDomainSid(DirectoryContext connectionConfig)
    {
        try
        {
            using var defaultNamingContext = _connection.FindEntry(connectionConfig);
            defaultNamingContext.RefreshCache(new[]
            {
                "ObjectSid",
            });
            return new SecurityIdentifier((byte[])defaultNamingContext.Properties["ObjectSid"].Value, 0).Value;
        }
        catch (Exception exception)
        {
            _progress?.LogError("Error reading domain SID", string.Empty, exception.Message, exception);
            return null;
        }
    }

    /// <summary>
    /// True when any msDS-EnabledFeature value on the configuration entry contains "CN=Recycle Bin
    /// Feature", compared case-insensitively; an entry with no properties gives false.
    /// </summary>
    private bool GetRecycleBinState(DirectoryContext connectionConfig, string configurationNamingContext)
    {
        using var configurationEntry = _connection.OpenEntry(connectionConfig, configurationNamingContext);
        var props = configurationEntry.Properties;
        if (props.Count == 0)
        {
            return false;
        }

        var featureCollection = props["msDS-EnabledFeature"];
        foreach (var feature in featureCollection)
        {
            if (feature.ToString()!.Contains("CN=Recycle Bin Feature", StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Finds the msExchSchemaVersionPt attribute in the schema and returns its RangeUpper; no match
    /// or any exception gives null, which the rest of the class treats as no Exchange.
    /// </summary>
    private int? GetExchangeSchemaVersion(DirectoryContext connectionConfig, string schemaDn)
    {
        try
        {
            const string filter = "(&(ldapDisplayName=msExchSchemaVersionPt)(objectClass=attributeSchema))";
            var searcher = new DirectorySearcher
            {
                SearchRoot = _connection.FindEntry(connectionConfig, schemaDn),
                SearchScope = System.DirectoryServices.SearchScope.Subtree,
                Filter = filter
            };

            searcher.PropertiesToLoad.Add("RangeUpper");
            using (searcher)
            {
                var result = searcher.FindOne();

                if (result == null)
                {
                    return null;
                }

                // Property names in a SearchResult can differ in case from the requested name, so
                // the key is matched case-insensitively and only the first value is returned.
                var entries = result.Properties.Cast<DictionaryEntry>()
                    .Where(p => StringComparer.CurrentCultureIgnoreCase.Equals(p.Key, "RangeUpper"));
                foreach (var entry in entries)
                {
                    foreach (var value in (ResultPropertyValueCollection)entry.Value!)
                    {
                        return (int?)value;
                    }
                }
            }
        }
        catch (Exception exception)
        {
            _progress?.LogWarning("Could not get Exchange Schema Version", string.Empty, exception.Message, exception);
        }

        return null;
    }

    /// <summary>
    /// Returns the LegacyExchangeDN of the first msExchOrganizationContainer with a fixed
    /// administrative-group suffix appended, or null when none is found; exceptions are not caught
    /// here.
    /// </summary>
    private string? GetExchangeOrganization(DirectoryContext connectionConfig, string configurationNamingContext)
    {
        var searcher = new DirectorySearcher
        {
            SearchRoot = _connection.FindEntry(connectionConfig, configurationNamingContext),
            SearchScope = System.DirectoryServices.SearchScope.Subtree,
            Filter = "(&(objectClass=msExchOrganizationContainer))"
        };

        searcher.PropertiesToLoad.Add("LegacyExchangeDN");

        using (searcher)
        {
            var result = searcher.FindOne();

            if (result == null)
            {
                return null;
            }

            var entries = result.Properties.Cast<DictionaryEntry>()
                .Where(p => StringComparer.CurrentCultureIgnoreCase.Equals(p.Key, "legacyexchangedn"));
            foreach (var entry in entries)
            {
                foreach (var value in (ResultPropertyValueCollection)entry.Value!)
                {
                    return (string)value + "/ou=Exchange Administrative Group (FYDIBOHF23SPDLT)";
                }
            }

            return null;
        }
    }

    /// <summary>
    /// One classSchema object: Name is its ldapDisplayName, the three lists hold class names walked
    /// by GetClassAttributes, and Attributes holds every may/must attribute name.
    /// </summary>
    private class ClassSchema
    {
        public string Name { get; set; }

        public List<string> SubClassOf { get; } = new List<string>();

        public List<string> AuxiliaryClass { get; } = new List<string>();

        public List<string> SystemAuxiliaryClass { get; } = new List<string>();

        public HashSet<string> Attributes { get; } = new HashSet<string>();

        public override string ToString()
        {
            return Name;
        }
    }
}
