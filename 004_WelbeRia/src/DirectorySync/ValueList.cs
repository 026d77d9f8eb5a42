/*
 * An object collection with helpers that return the first value usable as an int or a bool.
 */
using System.Collections.ObjectModel;

namespace DirectorySync;

public class ValueList : Collection<object>
{
  public ValueList()
  {
  }

  public ValueList(IEnumerable<object> items)
  {
    foreach (var item in items)
      Add(item);
  }

  public int FirstInt(int defaultValue)
  {
    foreach (var item in this)
      if (item is int)
        return (int)item;
      else
        try
        {
          // A null item converts to 0; only overflow is skipped, e.g. a long 3000000000, while
          // non-numeric strings throw FormatException.
          return Convert.ToInt32(item);
        }
        catch (OverflowException)
        {
        }

    return defaultValue;
  }

  public bool? FirstBool(bool? defaultValue = default)
  {
    // Only boxed bools count; a string "true" is ignored.
    foreach (var item in this)
      if (item is bool)
        return (bool)item;

    return defaultValue;
  }
}
