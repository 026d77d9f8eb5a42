namespace DirectorySync;

/// <summary>
/// Settings for the target organizational unit.
/// </summary>
public class OuSettings
{
    /// <summary>
    /// Gets or sets the name of the target container.
    /// </summary>
    public string? TargetContainerName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the target organizational unit is created.
    /// </summary>
    public bool CreateTargetOu { get; set; }
}
