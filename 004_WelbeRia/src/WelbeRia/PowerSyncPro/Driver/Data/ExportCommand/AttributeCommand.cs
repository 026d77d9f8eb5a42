namespace WelbeRia.PowerSyncPro.Driver.Data.ExportCommand;

/// <summary>
/// One value change for an attribute, with how the server should apply it.
/// </summary>
public class AttributeCommand
{


    /// <summary>
    /// The value of the attribute.
    /// </summary>
    public object Value { get; set; }

    /// <summary>
    /// This action will tell the server how to modify the attribute in AD. 
    /// </summary>
    public ExportAttributeAction ExportAction { get; set; }

    /// <summary>
    /// This is the unique attribute Id for the attribute.
    /// </summary>
    public Guid Id { get; set; }
    
    public object ObjectName { get; set; }
}
