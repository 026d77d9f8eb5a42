/*
 * Pairs an attribute name with its values, stored in a name-keyed dictionary.
 */
namespace DirectorySync;

public class AttributeValues
{
  public AttributeValues()
  {
  }

  public AttributeValues(string attributeName, IEnumerable<object> values)
  {
    AttributeName = attributeName;
    Values = new(values);
  }

  public string AttributeName { get; set; }
  public ValueList Values { get; set; }
}

public class AttributeDictionary : Dictionary<string, AttributeValues>
{
  /// <summary>
  /// Keys compare ordinally ignoring case, so "cn" and "CN" share one entry.
  /// </summary>
  public AttributeDictionary() : base(StringComparer.OrdinalIgnoreCase)
  {
  }
}
