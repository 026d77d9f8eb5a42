/*
 * Holds one directory entry returned by a search: name, path, type, attributes keyed by name
 * ignoring case, and changed attributes with their LastUpdatedUsn. CombinePagedData folds later
 * pages of the same entry into this one. AttributeValues offers typed reads that take the first
 * value of the wanted kind.
 */
using System.Collections.ObjectModel;

namespace WelbeRia.PowerSyncPro.Driver.Data.SearchResults
{
    public class EntryObjectResult
    {
        public List<AttributeChangedDetails> ChangedAttributes { get; set; } = new List<AttributeChangedDetails>();

        /// <summary>
        /// Leaves Path and Name empty rather than null, and ObjectType keeps its default value.
        /// </summary>
        public EntryObjectResult()
        {
            AttributeResults = new AttributeResults();
            Path = string.Empty;
            Name = string.Empty;
        }

        public EntryObjectResult(string name, string path, ObjectType objectType)
        {
            AttributeResults = new AttributeResults();
            Path = path;
            ObjectType = objectType;
            Name = name;
        }

        public string Path { get; set; }

        public string Name { get; set; }

        public AttributeResults AttributeResults { get; set; }

        public ObjectType ObjectType { get; set; }

        /// <summary>
        /// Values for an attribute already present are appended, so 3 members plus 2 from the next
        /// page gives 5. Attributes new to this entry are taken over as the other page's own
        /// objects, so both results then share them.
        /// </summary>
        public void CombinePagedData(EntryObjectResult other)
        {
            foreach (var (key, otherResult) in other.AttributeResults)
            {
                if (AttributeResults.TryGetValue(key, out var existingResult))
                {
                    // Combine values for the existing attribute
                    foreach (var value in otherResult.Values)
                    {
                        existingResult.Values.Add(value);
                    }
                }
                else
                {
                    AttributeResults[key] = otherResult;
                }
            }
        }

        /// <summary>
        /// Add throws if the name is already present, ignoring case, so each attribute can be added
        /// only once.
        /// </summary>
        public void AddAttribute(string attributeName, object value)
        {
            AttributeResults.Add(attributeName, new AttributeResult(attributeName, new object[] { value }));
        }

        public void AddAttribute(string attributeName, object[] values)
        {
            AttributeResults.Add(attributeName, new AttributeResult(attributeName, values));
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for an absent attribute, while a present
        /// attribute with only null values gives an empty string.
        /// </summary>
        public string GetAttributeValueAsString(string propertyName)
        {
            foreach (object? value in AttributeResults[propertyName].Values)
            {
                if (value != null)
                {
                    return value.ToString();
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Pairs a changed attribute's name with its LastUpdatedUsn value.
    /// </summary>
    public class AttributeChangedDetails
    {
        public AttributeChangedDetails(string name, long lastUpdatedUsn)
        {
            Name = name;
            LastUpdatedUsn = lastUpdatedUsn;
        }

        public string Name { get; set; }

        public long LastUpdatedUsn { get; set; }
    }

    public class AttributeResult
    {
        /// <summary>
        /// Leaves AttributeName and Values null.
        /// </summary>
        public AttributeResult()
        { }

        public AttributeResult(string attributeName, IEnumerable<object> values)
        {
            AttributeName = attributeName;
            Values = new AttributeValues(values);
        }

        public string AttributeName { get; set; }
        public AttributeValues Values { get; set; }
    }

    /// <summary>
    /// A dictionary with case-insensitive string attribute keys and attribute results
    /// </summary>
    public class AttributeResults : Dictionary<string, AttributeResult>
    {
        public AttributeResults() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    /// <summary>
    /// Ordered list of one attribute's raw values, which may be of mixed types.
    /// </summary>
    public class AttributeValues : Collection<object>
    {
        public AttributeValues()
        {
        }

        public AttributeValues(IEnumerable<object> values)
        {
            foreach (var value in values)
            {
                this.Add(value);
            }
        }

        /// <summary>
        /// Returns the first value that is an int or that converts with Convert.ToInt32, and a null
        /// value converts to 0.
        /// </summary>
        public int GetAttributeValueAsInt(int defaultValue)
        {
            foreach (var value in this)
            {
                if (value is int)
                {
                    return (int)value;
                }
                try
                {
                    return Convert.ToInt32(value);
                }
                catch (OverflowException)
                {
                    // Only overflow moves on to the next value, so 5000000000 is skipped and a
                    // following "42" gives 42; FormatException and InvalidCastException propagate.
                    continue;
                }
            }

            return defaultValue;
        }

        public bool? GetAttributeValueAsBool(bool? defaultValue = default)
        {
            foreach (var value in this)
            {
                // Only actual bool values count, so text such as "true" is skipped.
                if (value is bool)
                {
                    return (bool)value;
                }
            }

            return defaultValue;
        }
    }
}
