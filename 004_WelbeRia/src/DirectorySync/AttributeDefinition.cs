/*
 * Holds the description of one directory attribute of a given object type, with optional flags.
 */
using WelbeRia.PowerSyncPro.Driver.Data;

namespace DirectorySync;

public class AttributeDefinition
{
    public ObjectType ObjectType { get; set; }
    public string AttributeName { get; set; }
    public string DataType { get; set; }
    public bool IsSingleValue { get; set; }
    /// <summary>
    /// The three flags start false and the identifier null unless a caller sets them.
    /// </summary>
    public bool DenyWrite { get; set; } = false;
    public bool IsLinked { get; set; } = false;
    public bool IsExchangeOnline { get; set; } = false;
    public string? Identifier { get; set; } = null;
}
