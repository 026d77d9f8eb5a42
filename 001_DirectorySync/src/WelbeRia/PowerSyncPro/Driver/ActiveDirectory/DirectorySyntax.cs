namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory;

/// <summary>
/// Schema syntaxes ("attributeSyntax:oMSyntax:oMObjectClass") and the data types they map to.
/// </summary>
public static class DirectorySyntax
{
    #region Data types

    public const string BOOLEAN = AttributeDataTypes.Boolean;
    public const string INTEGER = AttributeDataTypes.Int;
    public const string LARGE_INTEGER = AttributeDataTypes.BigInt;
    public const string STRING_CASE_SENSITIVE = AttributeDataTypes.String;
    public const string STRING_UNICODE = AttributeDataTypes.Text;
    public const string BINARY = AttributeDataTypes.Binary;
    public const string OCTET_STRING = AttributeDataTypes.Binary;
    public const string DATE_TIME = AttributeDataTypes.DateTime;
    public const string DN_REFERENCE = AttributeDataTypes.ObjectLink;
    public const string IDENTIFIER = AttributeDataTypes.Guid;
    public const string SKIP_STRING = AttributeDataTypes.Ignore;

    #endregion

    #region Syntax parts

    // The two keys built from these parts stand where the other version has "2.5.5.4:20:"
    // (case-ignore string) and "2.5.5.17:4:" (SID); one shared first part can form only the first.

    public const string ATTRIBUTE_SYNTAX_DISTINGUISHED_NAME = "2.5.5.4";
    public const string ATTRIBUTE_OM_SYNTAX_DISTINGUISHED_NAME = "20";
    public const string ATTRIBUTE_OM_SYNTAX_ADDRESS = "4";
    public const string ATTRIBUTE_OM_CLASS_NONE = "";

    #endregion

    #region Syntax classes

    public const string SYNTAX_CLASS_BOOLEAN = "2.5.5.8:1:";
    public const string SYNTAX_CLASS_INTEGER = "2.5.5.9:2:";
    public const string SYNTAX_CLASS_ENUMERATION = "2.5.5.9:10:";
    public const string SYNTAX_CLASS_LARGE_INTEGER = "2.5.5.16:65:";
    public const string SYNTAX_CLASS_CASE_EXACT_STRING = "2.5.5.3:27:";
    public const string SYNTAX_CLASS_PRINTABLE_STRING = "2.5.5.5:19:";
    public const string SYNTAX_CLASS_NUMERIC_STRING = "2.5.5.6:18:";
    public const string SYNTAX_CLASS_UNICODE_STRING = "2.5.5.12:64:";
    public const string SYNTAX_CLASS_OCTET_STRING = "2.5.5.10:4:";
    public const string SYNTAX_CLASS_UTC_TIME = "2.5.5.11:23:";
    public const string SYNTAX_CLASS_GENERALIZED_TIME = "2.5.5.11:24:";
    public const string SYNTAX_CLASS_DN_BINARY = "2.5.5.7:127:56060102050B1D";
    public const string SYNTAX_CLASS_DN_STRING = "2.5.5.1:127:2B0C0287731C00854A";

    #endregion
}
