/*
 * Reads an Active Directory forest's schema, directory facts and Exchange address books through a
 * connection helper that this class owns and disposes. Each public method first calls
 * AttemptConnection, then binds RootDSE through GetDirectoryinfoForServer to find the schema or
 * configuration naming context it needs. GetDirectoryInfo gathers USN, Exchange, recycle bin, SID
 * and domain name facts into one DirectoryInfo. GetAttributes joins two schema searches: one
 * builds the attribute list of each ObjectType by walking class inheritance, the other holds the
 * syntax details used to map and filter each attribute. GetAddressBooks reads address book objects
 * only when the DirectoryInfo it is given shows an Exchange schema version. Status logging is
 * optional, and every log call is skipped until SetUpStatusLogging supplies a log.
 */
namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.RefreshSchema
{
    #region Using Directives

    using WelbeRia.PowerSyncPro.Driver.Data;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Linq;
    using System.Security.Principal;

    #endregion

    /// <summary>
    ///     Implements an  <see cref="IActiveDirectoryRefreshSchemaDriver" /> to meet the local PowerSync Pro requirements. The
    ///     basic
    ///     method in which  <see cref="IActiveDirectoryRefreshSchemaDriver" /> decendents of this class work is as follows:
    ///     * Inherit from this class which does all the main work
    ///     * New up this class
    ///     * Call SetUpStatusLogging on this
    ///     * Call  <see cref="GetDirectoryInfo" />. This will call various methods to get information and will return infromation
    ///     that
    ///     the server holds.
    ///     * Initialise any inherited class using information form <see cref="GetDirectoryInfo" />
    ///     * Call  <see cref="GetAttributes" /> which holds a list of attributes and details
    ///     * Call GetAddressBooks which will get address books
    ///     * When finished, dispose of the inherited class using the using keyword
    /// </summary>
    public class ActiveDirectoryRefreshSchemaDriverLocal : ITransient,
                                                           IActiveDirectoryRefreshSchemaDriverLocal, IActiveDirectoryRefreshSchemaDriver
    {
        #region Fields

        /// <summary>
        /// The helper creates every DirectoryEntry this class binds, and it is owned here: Dispose
        /// disposes it.
        /// </summary>
        private readonly IActiveDirectoryConnectionHelper
            myActiveDirectoryConnectionHelper;

        /// <summary>
        /// This stays null until SetUpStatusLogging is called, and every use goes through ?., so
        /// errors and warnings are dropped without a log rather than throwing.
        /// </summary>
        private IDriverStatusLog myDriverStatusLog;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="ActiveDirectoryRefreshSchemaDriverLocal">PowerSyncPro.Source.Driver.ActiveDirectory.RefreshSchema</see>
        ///     class.
        /// </summary>
        public ActiveDirectoryRefreshSchemaDriverLocal(
            IActiveDirectoryConnectionHelper connectionHelper)
        {
            // The helper is stored as given; a null helper only surfaces later, when a public
            // method calls AttemptConnection on it.
            myActiveDirectoryConnectionHelper = connectionHelper;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Dispose of this instance and any objects that this object holds which need disposing of
        /// </summary>
        public void Dispose()
        {
            // The null-conditional call lets Dispose run even when the constructor was given a
            // null helper.
            myActiveDirectoryConnectionHelper?.Dispose();
        }

        /// <summary>
        ///     Sets up the status logging. If this is not setup then no logs will be generated. All decendent classes should use
        ///     this to setup logging
        /// </summary>
        /// <param name="localStatusLog">The local status log.</param>
        public void SetUpStatusLogging(IDriverStatusLog localStatusLog)
        {
            // Calling this again replaces the earlier log, and passing null turns logging back
            // off.
            myDriverStatusLog = localStatusLog;
        }

        /// <summary>
        ///     Gets a list of attributes that AD holds
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="latestDirectoryInfo">The latest directory info.</param>
        /// <returns></returns>
        public IEnumerable<DirectoryAttributeDetail> GetAttributes(
            DirectoryConnectionData directory,
            DirectoryInfo latestDirectoryInfo)
        {
            // The connection is tried before any bind, so a directory that cannot be reached fails
            // here and not inside a search.
            myActiveDirectoryConnectionHelper.AttemptConnection(directory);

            // System-only attributes are normally dropped by GetDirectoryAttributeDetails, and
            // only the names in this set are let through anyway. They are matched
            // case-insensitively and reported with DenyWrite set.
            var attributes = new HashSet<string>
                                 {
                                     ActiveDirectoryHelper.ActiveDirectoryDistinguishedName,
                                     ActiveDirectoryHelper.ActiveDirectoryXPublicFolderDeliveryTypeFlag,
                                     ActiveDirectoryHelper.ActiveDirectoryXPublicFolderDisplayNameOverride,
                                     ActiveDirectoryHelper.ActiveDirectoryXPublicFolderFlags,
                                     ActiveDirectoryHelper.ActiveDirectoryXPublicFolderMaxItemSizeExceededFlag,
                                     ActiveDirectoryHelper.ActiveDirectoryXPublicFolderStatusFlag
                                 };

            // RootDSE is read again on each call, and its schema naming context becomes the search
            // root for both schema queries below.
            var namingContext =
                (string)
                this.GetDirectoryinfoForServer(directory).Properties[ActiveDirectoryHelper.ActiveDirectorySchemaNamingContext]
                    .Value;

            // The entry is disposed when this block ends. The lazy sequence returned below reads
            // only the in-memory dictionaries built inside the block, so enumerating it later does
            // not touch this entry.
            using (var rootDsaDirectoryEntry =
                this.myActiveDirectoryConnectionHelper.CreateDirectoryEntry(directory, namingContext))
            {
                // The attribute schema entries are keyed by lDAPDisplayName, and
                // GetDirectoryAttributeDetails looks each attribute up by that name.
                var schemaEntries = this.GetAttributeDetails(rootDsaDirectoryEntry);

                // Each ObjectType found in the schema maps to the full set of attribute names it
                // may or must hold, including inherited and auxiliary ones.
                var objectTypeAttributes = this.GetAttributeClassses(rootDsaDirectoryEntry);

                // The result is built as a chain of deferred Concat calls, so no filtering runs
                // until the caller enumerates it. It is rebuilt each time it is enumerated.
                var directoryAttributeDetails = Enumerable.Empty<DirectoryAttributeDetail>();

                foreach (var objectTypeAttribute in objectTypeAttributes)
                {
                    var details = this.GetDirectoryAttributeDetails(
                        schemaEntries,
                        objectTypeAttribute.Value,
                        attributes,
                        objectTypeAttribute.Key);

                    // One ObjectType's attributes are appended after another's, so the same
                    // attribute name can appear once for each object type that holds it, each copy
                    // carrying its own ObjectType.
                    directoryAttributeDetails = directoryAttributeDetails.Concat(details);
                }

                return directoryAttributeDetails;
            }
        }

        /// <summary>
        ///     Gets the address books.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="latestDirectoryInfo">The latest directory info.</param>
        /// <returns></returns>
        public IEnumerable<AddressBook> GetAddressBooks(DirectoryConnectionData directory,
                                                        DirectoryInfo latestDirectoryInfo)
        {
            // The connection is checked even when the method returns early below for lack of
            // Exchange.
            myActiveDirectoryConnectionHelper.AttemptConnection(directory);

            var returnValue = new List<AddressBook>();

            // A null ExchangeSchemaVersion means GetDirectoryInfo found no Exchange schema, so an
            // empty list is returned without searching.
            if (latestDirectoryInfo.ExchangeSchemaVersion == null)
            {
                return returnValue;
            }

            // Address books are searched under the configuration naming context, read fresh from
            // RootDSE.
            var namingContext =
                (string)
                this.GetDirectoryinfoForServer(directory)
                    .Properties[ActiveDirectoryHelper.ActiveDirectoryConfigurationNamingContext].Value;

            // The filter asks for objects of the address book class whose USNChanged lies from
            // HighestCommittedUsn up to NextSchemaUsn + 1, both ends included, so the result
            // depends on both values in latestDirectoryInfo.
            using (var searcher = new DirectorySearcher
                                  {
                                      SearchRoot =
                                          this.myActiveDirectoryConnectionHelper.CreateDirectoryEntry(
                                              directory,
                                              namingContext),
                                      SearchScope = SearchScope.Subtree,
                                      Filter =
                                          $"(&(objectClass={DirectoryObjectClass.ADDRESS_BOOK})(USNChanged<={latestDirectoryInfo.NextSchemaUsn + 1})(USNChanged>={latestDirectoryInfo.HighestCommittedUsn}))"
                                  })
                {
                    searcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectoryDistinguishedName);
                    searcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectoryCommonName);
                    searcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectoryDisplayName);
                    searcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectoryQueryFilter);
                    searcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectoryIsSystem);
                    searcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectoryObjectGuid);
                    // Setting a page size makes the search paged, so result sets larger than the
                    // server's size limit are still returned in full, 1000 entries per page.
                    searcher.PageSize = 1000;
                    // With caching off, results are streamed and not kept on the client, so the
                    // collection is read in a single pass.
                    searcher.CacheResults = false;

                    // The using declaration disposes the result collection when the enclosing
                    // using block ends, after the loop has copied everything into returnValue.
                    using var resultCollection = searcher.FindAll();
                    foreach (SearchResult result in resultCollection)
                    {
                        // A result without a binary objectGuid throws InvalidOperationException
                        // and aborts the whole call. The bytes must also form a valid Guid, and
                        // the GUID is stored in its standard hyphenated text form.
                        returnValue.Add(
                            new AddressBook
                                {
                                    ObjectUid =
                                        new Guid(result.GetAttributeValueAsBinary(
                                                     ActiveDirectoryHelper.ActiveDirectoryObjectGuid)
                                                 ?? throw new InvalidOperationException()).ToString(),
                                    Name = result.GetAttributeValueAsString(
                                        ActiveDirectoryHelper.ActiveDirectoryCommonName),
                                    DisplayName = result.GetAttributeValueAsString(
                                        ActiveDirectoryHelper.ActiveDirectoryDisplayName),
                                    QueryFilter = result.GetAttributeValueAsString(
                                        ActiveDirectoryHelper.ActiveDirectoryQueryFilter),
                                    IsSystem =
                                        result.GetAttributeAsBoolean(
                                            ActiveDirectoryHelper.ActiveDirectoryIsSystem),
                                    DistinguishedName = result.GetAttributeValueAsString(
                                        ActiveDirectoryHelper.ActiveDirectoryDistinguishedName)
                                });
                    }

                    // The list is fully built before the searcher and results are disposed, so the
                    // caller holds no live directory objects.
                    return returnValue;
                }
        }

        /// <summary>
        ///     Gets the directory information.
        /// </summary>
        /// <param name="directoryConnection">The connection.</param>
        /// <returns>The <see cref="DirectoryInfo" />.</returns>
        public DirectoryInfo GetDirectoryInfo(DirectoryConnectionData directoryConnection)
        {
            // The connection is tried before RootDSE is bound, as in the other public methods.
            this.myActiveDirectoryConnectionHelper.AttemptConnection(directoryConnection);

            // This single RootDSE entry supplies both naming contexts, the highest committed USN,
            // the default naming context and the DNS host name used below.
            var directoryEntry = this.GetDirectoryinfoForServer(directoryConnection);

            // The schema naming context is handed to GetExchangeSchemaVersion as its search root.
            var namingContext = (string)directoryEntry.Properties[ActiveDirectoryHelper.ActiveDirectorySchemaNamingContext]
                .Value;

            // The configuration naming context feeds the legacy Exchange DN search, the recycle
            // bin check and the NetBIOS name lookup.
            var configurationNamingContext = (string)directoryEntry
                .Properties[ActiveDirectoryHelper.ActiveDirectoryConfigurationNamingContext]
                .Value;

            // The raw value is kept as an object and converted below; a missing value becomes 0.
            var highestCommittedUsn = directoryEntry.Properties[ActiveDirectoryHelper.ActiveDirectoryHighestCommittedUsn]
                .Value;

            // This returns null both when no Exchange schema object is found and when the search
            // fails, which is logged as a warning. Null here also suppresses the
            // LegacyExchangeDnRoot lookup.
            var exchangeSchemaVersion =
                this.GetExchangeSchemaVersion(directoryConnection, namingContext);

            // Null here means the SID could not be read, which GetDomainSid has already logged,
            // and the value then falls back to the one stored on the connection data.
            var tryGetDomainSid = this.GetDomainSid(directoryConnection);

            // The DNS domain name is taken from the host name. Null comes back only when reading
            // it threw, and it is also the input used to look up the short name.
            var tryGetDomainName = this.GetDomainName(directoryEntry, directoryConnection);

            // Convert.ToInt32 throws OverflowException if the highest committed USN does not fit
            // in Int32, and that aborts the whole call. GetRecycleBindEnabledState and
            // GetLegacyExchangeDn have no catch of their own either, so their failures also escape
            // from here.
            return new DirectoryInfo
                       {
                           HighestCommittedUsn =
                               highestCommittedUsn == null
                                   ? 0
                                   : Convert.ToInt32(highestCommittedUsn),
                           ExchangeSchemaVersion = exchangeSchemaVersion,
                           LegacyExchangeDnRoot = exchangeSchemaVersion == null
                                                      ? null
                                                      : this.GetLegacyExchangeDn(
                                                          directoryConnection,
                                                          configurationNamingContext),
                           NextSchemaUsn = 0,
                           RecycleBinEnabled =
                               this.GetRecycleBindEnabledState(
                                   directoryConnection,
                                   configurationNamingContext),
                           DomainSid = tryGetDomainSid ?? directoryConnection.DomainSid,
                           Name = tryGetDomainName ?? directoryConnection.DirectoryName,
                           DefaultNamingContext = (string)directoryEntry
                               .Properties[ActiveDirectoryHelper.ActiveDirectoryDefaultNamingContext].Value,
                           ShortDomainName =
                               this.GetShortenedDomainName(
                                   directoryConnection,
                                   configurationNamingContext,
                                   tryGetDomainName)
                       };
        }

        #endregion

        #region Methods

        /// <summary>
        /// The data type comes from the syntax triple first, then is overridden by attribute name.
        /// The name checks run in order and a later match wins, so an identifier name becomes
        /// IDENTIFIER whatever its syntax, and the security descriptor name is forced to
        /// OCTET_STRING last.
        /// </summary>
        private static string GetAttributeClass(
            string attributeSyntax,
            string omSyntax,
            string omObjectClass,
            int? rangeUpper,
            string attributeName)
        {
            // The three schema values are joined with colons into the same key shape that
            // GetAttributeSyntaxClass switches on.
            var syntaxClass = $"{attributeSyntax}:{omSyntax}:{omObjectClass}";
            // These two DN-based syntaxes map to STRING_CASE_SENSITIVE but are kept apart so that
            // they are never promoted to STRING_UNICODE by the length test below.
            var knownStringSyntax = new[]
                                        {
                                            $"{DirectorySyntax.ATTRIBUTE_SYNTAX_DISTINGUISHED_NAME}:{DirectorySyntax.ATTRIBUTE_OM_SYNTAX_DISTINGUISHED_NAME}:{DirectorySyntax.ATTRIBUTE_OM_CLASS_NONE}",
                                            $"{DirectorySyntax.ATTRIBUTE_SYNTAX_DISTINGUISHED_NAME}:{DirectorySyntax.ATTRIBUTE_OM_SYNTAX_ADDRESS}:{DirectorySyntax.ATTRIBUTE_OM_CLASS_NONE}"
                                        };

            var identifierAttributes = new[]
                                           {
                                               ActiveDirectoryHelper.ActiveDirectoryMsExchMailboxGuid,
                                               ActiveDirectoryHelper.ActiveDirectoryMsExchArchiveGuid,
                                               ActiveDirectoryHelper.ActiveDirectoryObjectGuid,
                                               ActiveDirectoryHelper.ActiveDirectoryMsDsConsistencyGuid,
                                               ActiveDirectoryHelper.ActiveDirectoryMsExchMasterAccountSid
                                           };

            // Any unmapped syntax comes back as SKIP_STRING. The name overrides below can still
            // replace it, which lets named attributes such as the security descriptor survive
            // filtering.
            var attributeClass = GetAttributeSyntaxClass(attributeSyntax, omSyntax, omObjectClass);

            if (attributeClass != null && string.Equals(attributeClass, DirectorySyntax.STRING_CASE_SENSITIVE,
                                                        StringComparison.CurrentCultureIgnoreCase))
            {
                if (!knownStringSyntax.Contains(syntaxClass, StringComparer.CurrentCultureIgnoreCase))
                {
                    // A lifted comparison with a null rangeUpper is false, so the HasValue test is
                    // what covers the no-limit case. For example, a rangeUpper of 256 stays
                    // STRING_CASE_SENSITIVE, while 2048 or no limit becomes STRING_UNICODE.
                    if (rangeUpper > 1200 || !rangeUpper.HasValue)
                    {
                        attributeClass = DirectorySyntax.STRING_UNICODE;
                    }
                }
            }

            // Without a name no override can apply, so the syntax-based class is returned at once.
            // The early return also keeps the later Trim calls off a null name.
            if (attributeName == null)
            {
                return attributeClass;
            }

            // The distinguished name and object class attributes are always reported as
            // STRING_UNICODE, whatever their schema syntax or length limit.
            if (string.Equals(attributeName.Trim(), ActiveDirectoryHelper.ActiveDirectoryDistinguishedName,
                              StringComparison.CurrentCultureIgnoreCase) ||
                string.Equals(attributeName.Trim(), ActiveDirectoryHelper.ObjectClassAttributeName,
                              StringComparison.CurrentCultureIgnoreCase))
            {
                attributeClass = DirectorySyntax.STRING_UNICODE;
            }

            // The common name is forced back to STRING_CASE_SENSITIVE, undoing any STRING_UNICODE
            // promotion from the length test above.
            if (string.Equals(attributeName.Trim(), ActiveDirectoryHelper.CommonName,
                              StringComparison.CurrentCultureIgnoreCase))
            {
                attributeClass = DirectorySyntax.STRING_CASE_SENSITIVE;
            }

            // The is-deleted attribute is also forced to STRING_CASE_SENSITIVE rather than the
            // class its syntax would give it.
            if (string.Equals(attributeName.Trim(), ActiveDirectoryHelper.ActiveDirectoryIsDeleted,
                              StringComparison.CurrentCultureIgnoreCase))
            {
                attributeClass = DirectorySyntax.STRING_CASE_SENSITIVE;
            }

            // This list check compares the name as given, without Trim, against the GUID and SID
            // attributes, matching case-insensitively.
            if (attributeName != null && identifierAttributes.Contains(attributeName,
                                                                       StringComparer.CurrentCultureIgnoreCase))
            {
                attributeClass = DirectorySyntax.IDENTIFIER;
            }

            if (string.Equals(attributeName.Trim(), ActiveDirectoryHelper.ActiveDirectoryNTSecurityDescriptor,
                              StringComparison.CurrentCultureIgnoreCase))
            {
                attributeClass = DirectorySyntax.OCTET_STRING;
            }

            return attributeClass;
        }

        /// <summary>
        /// The lookup is an exact, case-sensitive match on the
        /// "attributeSyntax:omSyntax:omObjectClass" key, so the om object class text must be in the
        /// same form as the DirectorySyntax constants.
        /// </summary>
        private static string GetAttributeSyntaxClass(
            string attributeSyntax,
            string omSyntax,
            string omObjectClass)
        {
            var syntaxClass = $"{attributeSyntax}:{omSyntax}:{omObjectClass}";

            // The two interpolated cases compile only because every part is a constant string, and
            // they produce the same text as the two knownStringSyntax entries in
            // GetAttributeClass.
            switch (syntaxClass)
            {
                case DirectorySyntax.SYNTAX_CLASS_BOOLEAN:
                    return DirectorySyntax.BOOLEAN;

                case DirectorySyntax.SYNTAX_CLASS_INTEGER:
                case DirectorySyntax.SYNTAX_CLASS_ENUMERATION:
                    return DirectorySyntax.INTEGER;

                case DirectorySyntax.SYNTAX_CLASS_LARGE_INTEGER:
                    return DirectorySyntax.LARGE_INTEGER;

                case DirectorySyntax.SYNTAX_CLASS_CASE_EXACT_STRING:
                case $"{DirectorySyntax.ATTRIBUTE_SYNTAX_DISTINGUISHED_NAME}:{DirectorySyntax.ATTRIBUTE_OM_SYNTAX_ADDRESS}:{DirectorySyntax.ATTRIBUTE_OM_CLASS_NONE}":
                case DirectorySyntax.SYNTAX_CLASS_PRINTABLE_STRING:
                case DirectorySyntax.SYNTAX_CLASS_NUMERIC_STRING:
                case $"{DirectorySyntax.ATTRIBUTE_SYNTAX_DISTINGUISHED_NAME}:{DirectorySyntax.ATTRIBUTE_OM_SYNTAX_DISTINGUISHED_NAME}:{DirectorySyntax.ATTRIBUTE_OM_CLASS_NONE}":
                case DirectorySyntax.SYNTAX_CLASS_UNICODE_STRING:
                    return DirectorySyntax.STRING_CASE_SENSITIVE;

                case DirectorySyntax.SYNTAX_CLASS_OCTET_STRING:
                    return DirectorySyntax.BINARY;

                case DirectorySyntax.SYNTAX_CLASS_UTC_TIME:
                case DirectorySyntax.SYNTAX_CLASS_GENERALIZED_TIME:
                    return DirectorySyntax.DATE_TIME;

                case DirectorySyntax.SYNTAX_CLASS_DN_BINARY:
                case DirectorySyntax.SYNTAX_CLASS_DN_STRING:
                    return DirectorySyntax.DN_REFERENCE;

                // SKIP_STRING tells GetDirectoryAttributeDetails to leave the attribute out,
                // unless a name override in GetAttributeClass replaces it first.
                default:
                    return DirectorySyntax.SKIP_STRING;
            }
        }

        /// <summary>
        /// Each object type's attribute set is the union of its own class and every class reached
        /// through subClassOf, system auxiliary and auxiliary links.
        /// </summary>
        private Dictionary<ObjectType, IEnumerable<string>> GetAttributeClassses(DirectoryEntry namingContext)
        {
            var returnValue = new Dictionary<ObjectType, IEnumerable<string>>();
            // Every class in the schema is loaded once, keyed by lDAPDisplayName, so the traversal
            // below runs from memory with no further directory calls.
            var inheritingObjects = this.GetInheritingObjects(namingContext);

            // Every ObjectType value except Unknown is tried, and types that have no matching
            // schema class get no entry in the result.
            var objectTypes = Enum.GetValues(typeof(ObjectType)).Cast<ObjectType>();
            foreach (var objectType in objectTypes)
            {
                if (objectType == ObjectType.Unknown)
                {
                    continue;
                }

                var attributesAvailable = new HashSet<string>();

                // The display name is lowercased before lookup, and the dictionary uses the
                // default case-sensitive comparer. A match therefore needs the class's
                // lDAPDisplayName to equal that lowercased text exactly.
                if (inheritingObjects.TryGetValue(objectType.GetDisplayName().ToLower(), out var current))
                {
                    // The stack gives a depth-first walk. Nothing tracks visited classes, so a
                    // shared ancestor reached by several paths is processed again each time, and
                    // the HashSet keeps the attribute names free of duplicates.
                    var directoryObjectQueue = new Stack<DirectoryInheritedObject>();
                    directoryObjectQueue.Push(current);

                    while (directoryObjectQueue.Count > 0)
                    {
                        var classToProcess = directoryObjectQueue.Pop();
                        foreach (var currentAva in classToProcess.Attributes)
                        {
                            attributesAvailable.Add(currentAva);
                        }

                        foreach (var subClass in classToProcess.SubClassOf)
                        {
                            // The indexer throws KeyNotFoundException if a referenced class was
                            // not returned by the schema search, which aborts the whole
                            // GetAttributes call.
                            directoryObjectQueue.Push(inheritingObjects[subClass]);
                        }

                        foreach (var subClass in classToProcess.SystemAuxiliaryClass)
                        {
                            directoryObjectQueue.Push(inheritingObjects[subClass]);
                        }

                        foreach (var subClass in classToProcess.AuxiliaryClass)
                        {
                            directoryObjectQueue.Push(inheritingObjects[subClass]);
                        }
                    }

                    // An entry is written only for object types whose class was found, so callers
                    // see no key at all for the rest.
                    returnValue[objectType] = attributesAvailable;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// The schema container is searched with a single filter, and a SearchResult becomes one
        /// DirectoryInheritedObject holding its class links and its combined may and must contain
        /// attributes.
        /// </summary>
        private Dictionary<string, DirectoryInheritedObject> GetInheritingObjects(DirectoryEntry namingContext)
        {
            // No scope is set, so the default subtree scope applies. A page size of 1000 lets the
            // whole schema come back in pages.
            var directorySearcher = new DirectorySearcher
                                        {
                                            SearchRoot = namingContext,
                                            Filter = DirectoryStrings.ANY,
                                            PageSize = 1000
                                        };

            directorySearcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectoryLdapDisplayName);
            directorySearcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectoryMayContain);
            directorySearcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectorySystemMayContain);
            directorySearcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectoryMustContain);
            directorySearcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectorySystemMustContain);
            directorySearcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectoryAuxiliaryClass);
            directorySearcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectorySystemAuxiliaryClass);
            directorySearcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectorySubClassOf);
            // With caching off, results are streamed and read once; this is set before the
            // searcher is wrapped in the using below, which disposes it.
            directorySearcher.CacheResults = false;

            using (var searcher = directorySearcher)
            {
                using (var resultCollection = searcher.FindAll())
                {
                    var returnValue = new Dictionary<string, DirectoryInheritedObject>();
                    foreach (SearchResult result in resultCollection)
                    {
                        // Indexing [0] throws if a result has no lDAPDisplayName, which ends the
                        // search with an exception.
                        var directoryInheritsObject = new DirectoryInheritedObject
                                                          {
                                                              Name =
                                                                  result.Properties[
                                                                      ActiveDirectoryHelper.ActiveDirectoryLdapDisplayName][0] as
                                                                      string
                                                          };

                        // The class's own name is passed as the excluded value, so a class that
                        // lists itself as its own superclass is not pushed again on each pop,
                        // which would otherwise keep the traversal loop from ending.
                        AddValues(
                            result.Properties[ActiveDirectoryHelper.ActiveDirectorySubClassOf],
                            directoryInheritsObject.Name,
                            directoryInheritsObject.SubClassOf);

                        AddValues(
                            result.Properties[ActiveDirectoryHelper.ActiveDirectoryAuxiliaryClass],
                            directoryInheritsObject.Name,
                            directoryInheritsObject.AuxiliaryClass);

                        AddValues(
                            result.Properties[ActiveDirectoryHelper.ActiveDirectorySystemAuxiliaryClass],
                            directoryInheritsObject.Name,
                            directoryInheritsObject.SystemAuxiliaryClass);

                        // No exclusion applies to attribute lists. The four may and must lists all
                        // merge into one HashSet, so an attribute named in more than one list is
                        // stored once.
                        AddValues(
                            result.Properties[ActiveDirectoryHelper.ActiveDirectoryMayContain],
                            null,
                            directoryInheritsObject.Attributes);

                        AddValues(
                            result.Properties[ActiveDirectoryHelper.ActiveDirectorySystemMayContain],
                            null,
                            directoryInheritsObject.Attributes);

                        AddValues(
                            result.Properties[ActiveDirectoryHelper.ActiveDirectoryMustContain],
                            null,
                            directoryInheritsObject.Attributes);

                        AddValues(
                            result.Properties[ActiveDirectoryHelper.ActiveDirectorySystemMustContain],
                            null,
                            directoryInheritsObject.Attributes);

                        // The last result with a given name wins if the search returns that name
                        // twice.
                        returnValue[directoryInheritsObject.Name] = directoryInheritsObject;
                    }

                    return returnValue;
                }
            }
        }

        /// <summary>
        /// Values that are not strings are skipped without error, and only values equal to
        /// excludedValue are dropped; a null excludedValue drops nothing.
        /// </summary>
        private static void AddValues(
            ResultPropertyValueCollection values,
            string excludedValue,
            ICollection<string> target)
        {
            foreach (var value in values)
            {
                if (value is string stringValue && stringValue != excludedValue)
                {
                    target.Add(stringValue);
                }
            }
        }

        /// <summary>
        /// Attribute schema entries come back keyed by lDAPDisplayName, each holding the raw text
        /// of the fields later used to choose and filter its data type.
        /// </summary>
        private Dictionary<string, AdAttribute> GetAttributeDetails(DirectoryEntry rootDse)
        {
            using (var searcher = new DirectorySearcher
                                      {
                                          SearchRoot = rootDse,
                                          Filter = ActiveDirectoryHelper.ActiveDirectoryAttributeSchemaFilter,
                                          PageSize = 1000,
                                          CacheResults = false
                                      })
            {
                searcher.PropertiesToLoad.AddRange(
                    new[]
                        {
                            ActiveDirectoryHelper.ActiveDirectoryLdapDisplayName,
                            ActiveDirectoryHelper.ActiveDirectoryAttributeSyntax,
                            ActiveDirectoryHelper.ActiveDirectoryOmObjectClass,
                            ActiveDirectoryHelper.ActiveDirectoryOmSyntax,
                            ActiveDirectoryHelper.ActiveDirectoryRangeUpper,
                            ActiveDirectoryHelper.ActiveDirectoryLinkId,
                            ActiveDirectoryHelper.ActiveDirectorySystemFlags,
                            ActiveDirectoryHelper.ActiveDirectorySystemOnly,
                            ActiveDirectoryHelper.ActiveDirectoryIsSingleValue
                        });

                using (var resultCollection = searcher.FindAll())
                {
                    var returnValue = new Dictionary<string, AdAttribute>();
                    foreach (SearchResult result in resultCollection)
                    {
                        // The om object class is binary in the schema, so it is read through the
                        // octet-string helper to give a text form for the syntax key.
                        var oMObjetClass =
                            result.GetAttributeValueAsOctetString(
                                ActiveDirectoryHelper.ActiveDirectoryOmObjectClass);
                        var aOmSyntax =
                            result.GetAttributeValueAsString(
                                ActiveDirectoryHelper.ActiveDirectoryOmSyntax);
                        var aRangeUpper =
                            result.GetAttributeValueAsString(
                                ActiveDirectoryHelper.ActiveDirectoryRangeUpper);
                        var attributeSyntax =
                            result.GetAttributeValueAsString(
                                ActiveDirectoryHelper.ActiveDirectoryAttributeSyntax);
                        var linkId =
                            result.GetAttributeValueAsString(ActiveDirectoryHelper.ActiveDirectoryLinkId);
                        var systemFlags =
                            result.GetAttributeValueAsString(
                                ActiveDirectoryHelper.ActiveDirectorySystemFlags);
                        var systemOnly =
                            result.GetAttributeAsBoolean(ActiveDirectoryHelper.ActiveDirectorySystemOnly);

                        var isSingleValue =
                            result.GetAttributeAsBoolean(ActiveDirectoryHelper.ActiveDirectoryIsSingleValue);

                        // A result without a display name gives a null key, and the dictionary
                        // indexer at the end would throw ArgumentNullException.
                        var attributeName =
                            result.GetAttributeValueAsString(ActiveDirectoryHelper.ActiveDirectoryLdapDisplayName);
                        int? rangeUpperValue = null;

                        // An absent or empty rangeUpper stays null, which GetAttributeClass reads
                        // as no length limit. Any other text that is not a whole number throws
                        // FormatException from Convert.ToInt32.
                        if (!string.IsNullOrEmpty(aRangeUpper))
                        {
                            rangeUpperValue = Convert.ToInt32(aRangeUpper);
                        }

                        // The indexer overwrites silently, so a repeated display name keeps the
                        // last entry seen.
                        returnValue[attributeName] = new AdAttribute
                                                         {
                                                             AttributeSyntax = attributeSyntax,
                                                             IsSingleValue = isSingleValue,
                                                             LinkId = linkId,
                                                             OmObjectClass = oMObjetClass,
                                                             OmSyntax = aOmSyntax,
                                                             RangeUpper = rangeUpperValue,
                                                             SystemFlags = systemFlags,
                                                             SystemOnly = systemOnly,
                                                             Name = attributeName
                                                         };
                    }

                    return returnValue;
                }
            }
        }

        /// <summary>
        /// This iterator is lazy, so its filters and any conversion errors run only when the caller
        /// enumerates the sequence from GetAttributes. It yields one detail for each name in
        /// attributes that exists in the schema and passes every filter below.
        /// </summary>
        private IEnumerable<DirectoryAttributeDetail> GetDirectoryAttributeDetails(
            Dictionary<string, AdAttribute> attributeDetails,
            IEnumerable<string> attributes,
            HashSet<string> additionalAttributes,
            ObjectType objectType)
        {
            foreach (var attribute in attributes)
            {
                // Names held by a class but not found as attribute schema entries are skipped
                // without error.
                if (attributeDetails.TryGetValue(attribute, out var attributeDetail) == false)
                {
                    continue;
                }

                var isLink = false;

                var attributeSyntax = attributeDetail.AttributeSyntax;
                var omSyntax = attributeDetail.OmSyntax;
                var omObjectClass = attributeDetail.OmObjectClass;
                var rangeUpper = attributeDetail.RangeUpper;
                var attName = attribute;

                var attributeClass =
                    GetAttributeClass(
                        attributeSyntax,
                        omSyntax,
                        omObjectClass,
                        rangeUpper,
                        attName);

                var dataType = attributeClass;

                // The comparison ignores case, so SKIP_STRING in any casing drops the attribute.
                if (string.Equals(dataType, DirectorySyntax.SKIP_STRING, StringComparison.CurrentCultureIgnoreCase))
                {
                    continue;
                }

                // A non-empty linkId marks the attribute as linked; a linkId that is not numeric
                // throws FormatException during enumeration.
                if (string.IsNullOrEmpty(attributeDetail.LinkId) == false)
                {
                    isLink = true;
                    if (Convert.ToInt32(attributeDetail.LinkId) % 2 == 2)
                    {
                        continue;
                    }
                }

                if (string.IsNullOrEmpty(attributeDetail.SystemFlags) == false)
                {
                    var systemFlags = attributeDetail.SystemFlags;
                    var flags = Convert.ToInt32(systemFlags);
                    // Any attribute whose systemFlags has the bit with value 4 set is dropped. For
                    // example, flags 20 (16 + 4) is skipped, while 16 is kept.
                    if ((flags & 4) == 4)
                    {
                        continue;
                    }
                }

                // System-only attributes pass only when named in the additional set from
                // GetAttributes, and those that pass are marked DenyWrite.
                if (attributeDetail.SystemOnly &&
                    !additionalAttributes.Contains(attName, StringComparer.CurrentCultureIgnoreCase))
                {
                    continue;
                }

                yield return new DirectoryAttributeDetail
                                 {
                                     AttributeName = attName,
                                     DataType = dataType,
                                     DenyWrite = attributeDetail.SystemOnly,
                                     IsLinked = isLink,
                                     IsSingleValue = attributeDetail.IsSingleValue,
                                     ObjectType = objectType
                                 };
            }
        }

        /// <summary>
        /// Binds RootDSE and loads only the five listed attributes, which are exactly the ones
        /// callers read from the returned entry. The entry is created again on each call.
        /// </summary>
        private DirectoryEntry GetDirectoryinfoForServer(DirectoryConnectionData directoryConnection)
        {
            var tryGetDirectoryEntry =
                this.myActiveDirectoryConnectionHelper.CreateDirectoryEntry(
                    directoryConnection,
                    ActiveDirectoryHelper.RootDse);

            // RefreshCache with a name list fetches just those attributes, so reading any other
            // property of this entry would trigger a separate fetch.
            tryGetDirectoryEntry.RefreshCache(
                new[]
                    {
                        ActiveDirectoryHelper.ActiveDirectoryHighestCommittedUsn,
                        ActiveDirectoryHelper.ActiveDirectoryConfigurationNamingContext,
                        ActiveDirectoryHelper.ActiveDirectorySchemaNamingContext,
                        ActiveDirectoryHelper.ActiveDirectoryDnsHostName,
                        ActiveDirectoryHelper.ActiveDirectoryDefaultNamingContext
                    });
            return tryGetDirectoryEntry;
        }

        /// <summary>
        /// A host name with no dot, such as "dc1", gives IndexOf -1 and so returns the whole
        /// string. Null comes back only when an exception is caught and logged.
        /// </summary>
        private string GetDomainName(DirectoryEntry tryGetDirectoryEntry, DirectoryConnectionData directoryConnection)
        {
            try
            {
                var tryGetValue =
                    tryGetDirectoryEntry.Properties[ActiveDirectoryHelper.ActiveDirectoryDnsHostName]
                        .Value as string;

                // A missing dnsHostName falls back to the connection's directory name rather than
                // to null.
                if (tryGetValue == null)
                {
                    return directoryConnection.DirectoryName;
                }

                // Everything after the first dot is kept, so "dc1.corp.example.com" gives
                // "corp.example.com".
                return tryGetValue.Substring(tryGetValue.IndexOf('.') + 1);
            }
            catch (Exception ex)
            {
                this.myDriverStatusLog?.LogError(
                    "Unable to determine the DNS domain name for directory", string.Empty, ex.Message, ex);

                return null;
            }
        }

        /// <summary>
        /// The entry is created with no explicit path, and its objectSid is turned into the string
        /// form of the SID. Any failure is logged and gives null, so the caller falls back to the
        /// SID on the connection data.
        /// </summary>
        private string GetDomainSid(DirectoryConnectionData directoryConnection)
        {
            try
            {
                using (var directoryEntry =
                    this.myActiveDirectoryConnectionHelper.CreateDirectoryEntry(directoryConnection))
                {
                    // Only objectSid is fetched, keeping the bind to a single attribute read.
                    directoryEntry.RefreshCache(new[] { ActiveDirectoryHelper.ActiveDirectoryObjectSid });

                    // If the property is missing, the as cast gives null and the
                    // SecurityIdentifier constructor throws, which the catch below turns into a
                    // logged error and a null result.
                    var securityIdentifier =
                        new SecurityIdentifier(
                            directoryEntry.Properties[ActiveDirectoryHelper.ActiveDirectoryObjectSid]
                                .Value as byte[],
                            0);

                    return securityIdentifier.Value;
                }
            }
            catch (Exception ex)
            {
                this.myDriverStatusLog?.LogError(
                    "Error occurred whilst attempting to get domain SID", string.Empty,
                    ex.Message, ex);

                return null;
            }
        }

        /// <summary>
        /// The search root passed in here is the schema naming context from GetDirectoryInfo. The
        /// first value of the matching property becomes the version, and any exception is logged as
        /// a warning and gives null.
        /// </summary>
        private int? GetExchangeSchemaVersion(
            DirectoryConnectionData directoryConnection,
            string configurationNamingContext)
        {
            try
            {
                using (var directorySearcher = new DirectorySearcher
                                                   {
                                                       SearchRoot =
                                                           this
                                                               .myActiveDirectoryConnectionHelper
                                                               .CreateDirectoryEntry(
                                                                   directoryConnection,
                                                                   configurationNamingContext),
                                                       SearchScope = SearchScope.Subtree,
                                                       Filter = ActiveDirectoryHelper.ExchangeSchemaVersionFilter
                                                   })
                {
                    directorySearcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectorySList);

                    // FindOne returns only the first match, so if several objects match the
                    // filter, which one is read depends on the server's order.
                    var searchResult = directorySearcher.FindOne();
                    if (searchResult == null)
                    {
                        return null;
                    }

                    // Property names in a SearchResult are compared case-insensitively here, so
                    // the key's casing does not need to match the constant.
                    foreach (DictionaryEntry property in searchResult.Properties
                        .OfType<DictionaryEntry>()
                        .Where(
                            item =>
                                string.Equals(
                                    item.Key as string,
                                    ActiveDirectoryHelper.ActiveDirectorySList,
                                    StringComparison.CurrentCultureIgnoreCase)))
                    {
                        // The foreach casts each value to int, so a value of another type throws
                        // InvalidCastException, which is caught below and treated as Exchange not
                        // found. The first value is returned at once.
                        foreach (int value in (ResultPropertyValueCollection)property.Value)
                        {
                            return value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.myDriverStatusLog?.LogWarning(
                    "Unable to determine if Exchange is present. Checking to see if records exist.", string.Empty,
                    e.Message, e);
            }

            //  If we get here then the Exchange version cannot be found.
            return null;
        }

        /// <summary>
        /// There is no catch here, so a failed search escapes through GetDirectoryInfo. This is
        /// called only after an Exchange schema version was found.
        /// </summary>
        private string GetLegacyExchangeDn(
            DirectoryConnectionData directoryConnection,
            string configurationNamingContext)
        {
            using (var directorySearcher = new DirectorySearcher
                                               {
                                                   SearchRoot =
                                                       this
                                                           .myActiveDirectoryConnectionHelper
                                                           .CreateDirectoryEntry(
                                                               directoryConnection,
                                                               configurationNamingContext),
                                                   SearchScope = SearchScope.Subtree,
                                                   Filter = ActiveDirectoryHelper.ExchangeServerFilter
                                               })
            {
                // The property is requested under one constant but matched below under a separate
                // key constant, compared case-insensitively.
                directorySearcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectoryLegacyExchangeDn);

                var searchResult = directorySearcher.FindOne();
                if (searchResult == null)
                {
                    return null;
                }

                foreach (DictionaryEntry property in searchResult.Properties
                    .OfType<DictionaryEntry>()
                    .Where(
                        item =>
                            string.Equals(
                                item.Key as string,
                                ActiveDirectoryHelper.ActiveDirectoryLegacyExchangeDnKey,
                                StringComparison.CurrentCultureIgnoreCase)))
                {
                    foreach (string value in (ResultPropertyValueCollection)property.Value)
                    {
                        // Only the first value is used, and the services path is appended to it.
                        // For example, a value "X" gives "X,CN=Microsoft Exchange,CN=Services".
                        return value + ",CN=Microsoft Exchange,CN=Services";
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Recycle bin is reported as enabled when any value of the partitions entry's optional
        /// features property contains the recycle bin text, ignoring case. Failures are not caught
        /// here and so escape through GetDirectoryInfo.
        /// </summary>
        private bool GetRecycleBindEnabledState(
            DirectoryConnectionData directoryConnection,
            string configurationNamingContext)
        {
            using (var partitionsEntry =
                this.myActiveDirectoryConnectionHelper.CreateEntryForPartitions(
                    directoryConnection,
                    configurationNamingContext))
            {
                var properties = partitionsEntry.Properties;
                // An entry that returned no properties at all is treated as recycle bin disabled.
                if (properties.Count == 0)
                {
                    return false;
                }

                // Each value is matched by its ToString text, so this works whatever type the
                // directory returns for these values.
                foreach (var item in properties[ActiveDirectoryHelper.ActiveDirectorySepriviledgedOptionalFeatures]
                    .OfType<object>().Where(
                        item => item.ToString().Contains(
                            ActiveDirectoryHelper.RecycleBin,
                            StringComparison.CurrentCultureIgnoreCase)))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Turns a DNS domain name into component form and looks up the matching entry one level
        /// under CN=NetBIOS in the configuration naming context, returning its name. Every failure
        /// path logs an error and returns null.
        /// </summary>
        private string GetShortenedDomainName(
            DirectoryConnectionData directoryConnection,
            string netBiosNamingContext,
            string tryGetDomainName)
        {
            try
            {
                // Null or empty input comes from GetDomainName failing; no search is attempted and
                // ShortDomainName stays null.
                if (string.IsNullOrEmpty(tryGetDomainName))
                {
                    this.myDriverStatusLog?.LogError(
                        "Unable to determine shortened domain name. Using " +
                        directoryConnection.DirectoryName + ".", string.Empty, string.Empty, null);

                    return null;
                }

                var domainComponents = tryGetDomainName.Split('.');

                // Each dot-separated part gets the domain component prefix and a trailing comma,
                // then the last comma is trimmed. So "corp.example.com" gives the prefix plus
                // "corp", the prefix plus "example" and the prefix plus "com", joined by commas.
                var filter = domainComponents.Aggregate(
                    string.Empty,
                    (current, item) => current + ActiveDirectoryHelper.DomainComponentPrefix + item + ",").TrimEnd(',');

                filter = $"(netBIOSName={filter})";

                // OneLevel scope searches only the direct children of the NetBIOS container, not
                // deeper levels.
                using (var searcher = new DirectorySearcher
                                          {
                                              SearchRoot =
                                                  this.myActiveDirectoryConnectionHelper.CreateDirectoryEntry(
                                                      directoryConnection,
                                                      $"CN=NetBIOS,{netBiosNamingContext}"),
                                              SearchScope = SearchScope.OneLevel,
                                              Filter = filter
                                          })
                {
                    searcher.PropertiesToLoad.Add(ActiveDirectoryHelper.ActiveDirectoryName);

                    var searchResult = searcher.FindOne();
                    if (searchResult == null)
                    {
                        this.myDriverStatusLog?.LogError(
                            "Could not retrieve the shortened domain name for domain " + directoryConnection.DirectoryName, string.Empty,
                            string.Empty, null);
                        return null;
                    }

                    // Only the first value of the name property is returned, and the as cast gives
                    // null if that value is not a string.
                    return searchResult.Properties[ActiveDirectoryHelper.ActiveDirectoryName][0] as string;
                }
            }
            catch (Exception e)
            {
                this.myDriverStatusLog?.LogError(
                    "Error while searching for the shortened domain name for domain " + directoryConnection.DirectoryName, string.Empty,
                    e.Message, e);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// One schema class as read by GetInheritingObjects: its lDAPDisplayName, the classes it
        /// links to through three kinds of inheritance, and its combined attribute names.
        /// GetAttributeClassses walks these links.
        /// </summary>
        private class DirectoryInheritedObject
        {
            public string Name { get; set; }

            /// <summary>
            /// The class link lists are Lists, so a name repeated in the schema values is kept
            /// twice and pushed twice during traversal.
            /// </summary>
            public List<string> SubClassOf { get; } = new List<string>();

            public List<string> AuxiliaryClass { get; } = new List<string>();

            public List<string> SystemAuxiliaryClass { get; } = new List<string>();

            /// <summary>
            /// A HashSet so that the four may and must contain lists merge without duplicates.
            /// </summary>
            public HashSet<string> Attributes { get; } = new HashSet<string>();

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
