namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory;

/// <summary>
/// Attribute names, filters and values the schema refresh reads from the directory.
/// </summary>
public static class ActiveDirectoryHelper
{
    public const string RootDse = ActiveDirectoryConstants.RootDse;

    #region RootDSE

    public const string ActiveDirectorySchemaNamingContext = ActiveDirectoryConstants.SchemaNamingContext;
    public const string ActiveDirectoryConfigurationNamingContext = ActiveDirectoryConstants.ConfigurationNamingContext;
    public const string ActiveDirectoryDefaultNamingContext = ActiveDirectoryConstants.DefaultNamingContext;
    public const string ActiveDirectoryHighestCommittedUsn = ActiveDirectoryConstants.HighestCommittedUsn;
    public const string ActiveDirectoryDnsHostName = ActiveDirectoryConstants.DnsHostName;

    #endregion

    #region Object attributes

    public const string ActiveDirectoryDistinguishedName = "distinguishedName";
    public const string ActiveDirectoryName = "name";
    public const string ActiveDirectoryCommonName = "cn";
    public const string CommonName = "cn";
    public const string ObjectClassAttributeName = "objectClass";
    public const string ActiveDirectoryDisplayName = "DisplayName";
    public const string ActiveDirectoryObjectGuid = "objectGUID";
    public const string ActiveDirectoryObjectSid = "objectSid";
    public const string ActiveDirectoryIsDeleted = "isDeleted";
    public const string ActiveDirectoryNTSecurityDescriptor = "nTSecurityDescriptor";
    public const string ActiveDirectoryMsDsConsistencyGuid = "mS-DS-ConsistencyGuid";
    public const string ActiveDirectoryMsExchMailboxGuid = "msExchMailboxGuid";
    public const string ActiveDirectoryMsExchArchiveGuid = "msExchArchiveGUID";
    public const string ActiveDirectoryMsExchMasterAccountSid = "msExchMasterAccountSid";

    /// <summary>
    /// With distinguishedName, the attributes reported although the schema marks them system-only.
    /// </summary>
    public const string ActiveDirectoryXPublicFolderDeliveryTypeFlag = "name";
    public const string ActiveDirectoryXPublicFolderDisplayNameOverride = "msds-azobjectguid";
    public const string ActiveDirectoryXPublicFolderFlags = "objectguid";
    public const string ActiveDirectoryXPublicFolderMaxItemSizeExceededFlag = "objectsid";
    public const string ActiveDirectoryXPublicFolderStatusFlag = "objectclass";

    #endregion

    #region Schema (classSchema and attributeSchema)

    public const string ActiveDirectoryAttributeSchemaFilter = "(&(objectClass=attributeSchema)(!(isDeleted=TRUE)))";
    public const string ActiveDirectoryLdapDisplayName = "lDAPDisplayName";
    public const string ActiveDirectoryMayContain = "mayContain";
    public const string ActiveDirectorySystemMayContain = "systemMayContain";
    public const string ActiveDirectoryMustContain = "mustContain";
    public const string ActiveDirectorySystemMustContain = "systemMustContain";
    public const string ActiveDirectoryAuxiliaryClass = "auxiliaryClass";
    public const string ActiveDirectorySystemAuxiliaryClass = "systemAuxiliaryClass";
    public const string ActiveDirectorySubClassOf = "subClassOf";
    public const string ActiveDirectoryAttributeSyntax = "attributeSyntax";
    public const string ActiveDirectoryOmSyntax = "oMSyntax";
    public const string ActiveDirectoryOmObjectClass = "oMObjectClass";
    public const string ActiveDirectoryRangeUpper = ActiveDirectoryConstants.RangeUpper;
    public const string ActiveDirectoryLinkId = "linkID";
    public const string ActiveDirectorySystemFlags = "systemFlags";
    public const string ActiveDirectorySystemOnly = "systemOnly";
    public const string ActiveDirectoryIsSingleValue = "isSingleValued";

    #endregion

    #region Exchange

    public const string ExchangeSchemaVersionFilter = ActiveDirectoryConstants.ExchangeSchemaVersionFilter;

    /// <summary>
    /// The Exchange schema version is the range upper bound of msExchSchemaVersionPt.
    /// </summary>
    public const string ActiveDirectorySList = ActiveDirectoryConstants.RangeUpper;
    public const string ExchangeServerFilter = "(&(objectClass=msExchOrganizationContainer))";
    public const string ActiveDirectoryLegacyExchangeDn = "LegacyExchangeDN";
    public const string ActiveDirectoryLegacyExchangeDnKey = "legacyexchangedn";
    public const string ActiveDirectoryQueryFilter = "msExchQueryFilter";
    public const string ActiveDirectoryIsSystem = "msExchSystemAddressList";

    #endregion

    #region Configuration

    public const string ActiveDirectorySepriviledgedOptionalFeatures = "msDS-EnabledFeature";
    public const string RecycleBin = "CN=Recycle Bin Feature";
    public const string DomainComponentPrefix = "DC=";

    #endregion
}
