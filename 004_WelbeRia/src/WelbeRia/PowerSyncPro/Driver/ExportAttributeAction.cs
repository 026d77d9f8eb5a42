namespace WelbeRia.PowerSyncPro.Driver;

/// <summary>
/// This is the type of Attribute change to make when exporting
/// </summary>
public enum ExportAttributeAction
{
    /// <summary>
    /// Because None is -1, AddValue is 0, SetValue is 1 and RemoveValue is 2. An unset field
    /// therefore reads as AddValue, not None.
    /// </summary>
    None = -1,

    /// <summary>
    /// Add Value operation in the AttributeSlot
    /// </summary>
    AddValue,

    /// <summary>
    /// Set the entire value on the Attribute
    /// </summary>
    SetValue,

    /// <summary>
    /// Remove one or more values from the AttributeSlot
    /// </summary>
    RemoveValue
}
