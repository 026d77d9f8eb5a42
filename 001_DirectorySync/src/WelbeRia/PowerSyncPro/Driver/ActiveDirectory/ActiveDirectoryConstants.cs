/*
 * Holds shared Active Directory values: userAccountControl flag values, attribute and RootDSE
 * property names, capability OIDs and an LDAP filter. GetRangeEnd reads the upper bound from a
 * ranged attribute name such as those returned when values are paged.
 */
using System;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory;

public class ActiveDirectoryConstants
{
    public const int NORMAL_ENABLED_ACCOUNT = 512;

    public const int DISABLE_FLAG = 2;
    /// <summary>
    /// 512 | 2 gives 514, an enabled normal account with the disable bit set.
    /// </summary>
    public const int NORMAL_DISABLED_ACCOUNT = NORMAL_ENABLED_ACCOUNT | DISABLE_FLAG;

    public const string ExchangeEAPGUID = "{26491cfc-9e50-4857-861b-0cb8df22b5d7}";

    public const string GuidDeletedObjectsContainerW = "18e2ea80684f11d2b9aa00c04f79f805";

    #region Schema Properties

    /// <summary>
    /// Requested by ActiveDirectoryConnectionHelper.AttemptConnection to force a bind.
    /// </summary>
    public const string SupportedExtensions = "supportedExtension";
    public const string SupportedCapabilities = "supportedCapabilities";

    /// <summary>
    /// Fast Concurrent Bind Support
    /// Adam seems to expose this only
    /// however ms seems to say - LDAP_CAP_ACTIVE_DIRECTORY_V51_OID can be used for adam, lds and AD
    /// </summary>
    public const string OidFastConcurrentBindSupport = "1.2.840.113556.1.4.1781";

    public const string OidForAdam = "1.2.840.113556.1.4.1851";

    #endregion Schema Properties


    #region RootDSE Properties

    public const string RootDse = "RootDSE";
    public const string HighestCommittedUsn = "highestCommittedUSN";
    public const string SchemaNamingContext = "schemaNamingContext";
    public const string ConfigurationNamingContext = "configurationNamingContext";
    public const string DefaultNamingContext = "defaultNamingContext";

    #endregion RootDSE Properties

    #region Msds Attributes

    public const string RangeUpper = "RangeUpper";

    #endregion


    #region Computer Properties

    public const string DnsHostName = "dnsHostName";

    #endregion Computer Properties

    public const string ExchangeSchemaVersionFilter =
        "(&(ldapDisplayName=msExchSchemaVersionPt)(objectClass=attributeSchema))";

    public static int? GetRangeEnd(string propertyName)
    {
        // The split is case-sensitive, so only the lower-case ";range=" marker is found; a null
        // name throws here.
        var tokens = propertyName.Split([";range="], StringSplitOptions.None);
        if (tokens.Length > 1)
        {
            // For "member;range=0-1499" the second part is "0-1499", and splitting on '-' leaves
            // "1499" as the end.
            tokens = tokens[1].Split(['-'], StringSplitOptions.None);
            if (tokens.Length>1)
            {
                // For an open-ended range such as "1500-*" the end "*" does not parse, so null is
                // returned, the same as for a name without a range.
                if (int.TryParse(tokens[1], out var end))
                {
                    return end;
                }
            }
        }

        return null;
    }
}
