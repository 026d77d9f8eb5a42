namespace DirectorySync;

/// <summary>
/// Extension methods for <see cref="TriState" /> to support easy conversion to nullable booleans.
/// </summary>
public static class NullableBoolExtensions
{
    /// <summary>
    /// Converts a <see cref="TriState" /> value to a corresponding nullable boolean.
    /// </summary>
    /// <param name="value">
    /// The <see cref="TriState" /> value to convert.
    /// </param>
    /// <returns>
    /// A nullable boolean representing the <see cref="TriState" /> value, where:
    /// NotSet corresponds to null.
    /// False corresponds to false.
    /// True corresponds to true.
    /// </returns>
    public static bool? ToNullableBool(this TriState value)
    {
        // Undefined numeric TriState values fall through to null, the same as NotSet, so this
        // never throws.
        return value switch
        {
            TriState.NotSet => null,
            TriState.False => false,
            TriState.True => true,
            _ => null
        };
    }
}
