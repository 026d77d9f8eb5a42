/*
 * Flat data carrier for one attribute row of a directory, keyed by DirectoryAttributeId and
 * DirectoryId, with its data type, object type and value flags.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data;

public class AttributesForDirectoryDto
{
    public int DirectoryAttributeId { get; set; }

    public int DirectoryId { get; set; }


    public string AttributeName { get; set; }

    public string AttributeDataType { get; set; }


    public ObjectType ObjectType { get; set; }

    public bool IsSingleValue { get; set; }

    public bool IsLinked { get; set; }

    public bool IsExchangeOnline { get; set; }
}
