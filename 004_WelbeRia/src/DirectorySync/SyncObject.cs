/*
 * Models a directory object by path, name and type, with attributes as case-insensitive
 * name-to-values entries plus a list of per-attribute change records. Values enter through
 * AddValue or AddValues, and Merge folds another object's attributes into this one.
 */
using WelbeRia.PowerSyncPro.Driver.Data;

namespace DirectorySync;

public class SyncObject
{
  private string path;
  private string name;
  private AttributeDictionary attributeResults;
  private ObjectType objectType;
  private List<ChangeRecord> changedAttributes = new();

  public SyncObject()
  {
    AttributeResults = new();
    path = string.Empty;
    name = string.Empty;
  }

  public SyncObject(string path, string name, ObjectType objectType)
  {
    AttributeResults = new();
    this.name = name;
    this.objectType = objectType;
    this.path = path;
  }

  public string Path { get => path; set => path = value; }
  public string Name { get => name; set => name = value; }
  public AttributeDictionary AttributeResults { get => attributeResults; set => attributeResults = value; }
  public List<ChangeRecord> ChangedAttributes { get => changedAttributes; set => changedAttributes = value; }
  public ObjectType ObjectType { get => objectType; set => objectType = value; }

  public void Merge(SyncObject change)
  {
    // Shared keys get the incoming values appended, duplicates kept; new keys store the incoming
    // AttributeValues instance itself, so both objects then share it.
    foreach ((var key, var value) in change.AttributeResults)
      if (AttributeResults.TryGetValue(key, out var result))
        foreach (var item in value.Values) result.Values.Add(item);
      else
        AttributeResults[key] = value;
  }

  public void AddValue(string name, object value)
  {
    // Dictionary.Add throws when the name, ignoring case, already exists.
    AttributeResults.Add(name, new AttributeValues(name, new object[] { value }));
  }

  public void AddValues(string name, object[] values)
  {
    AttributeResults.Add(name, new AttributeValues(name, values));
  }

  /// <summary>
  ///   Returns the first instance of an attribute value
  /// </summary>
  public string GetFirstValue(string name)
  {
    // The indexer throws KeyNotFoundException for a missing name; nulls are skipped, and an empty
    // or all-null list yields an empty string.
    foreach (var attr in AttributeResults[name].Values)
      if (attr != null)
        return attr.ToString();

    return string.Empty;
  }
}

public class ChangeRecord
{
  public ChangeRecord(string name, long lastUpdatedUsn)
  {
    Name = name;
    LastUpdatedUsn = lastUpdatedUsn;
  }

  public string Name { get; set; }
  public long LastUpdatedUsn { get; set; }
}
