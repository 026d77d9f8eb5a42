/*
 * Groups the value commands for one named attribute of an exported object, with flags for
 * single-valued, linked and successful state.
 */
using System.Text.Json.Serialization;

namespace WelbeRia.PowerSyncPro.Driver.Data.ExportCommand;

public class AttributeCommands
{
    public AttributeCommands()
    {
        Values = new List<AttributeCommand>();
    }
    public string AttributeName { get; set; }


    /// <summary>
    /// Parses the first entry's value text, giving null when the list is empty or the text is not
    /// an integer.
    /// </summary>
    [JsonIgnore]
    public int? IntValue
    {
        get
        {
            var val = Values.FirstOrDefault();
            if (int.TryParse(val?.Value?.ToString(), out int value))
            {
                return value;
            }
            return default;
        }
    }
    public List<AttributeCommand> Values { get; set; }
    public bool IsSingleValue { get; set; }

    public bool IsLinked { get; set; }

    public int DirectoryAttributeId { get; set; }
    
    public bool WasSuccessful { get; set; }

    /// <summary>
    /// Returns the text of the first non-null value, skipping null entries, or an empty string.
    /// </summary>
    public string GetValueAsString()
    {
        foreach(var result in Values)
        {
            if (result?.Value != null)
            {
                return result.Value?.ToString();
            }
        }
        return string.Empty;
    }

}
