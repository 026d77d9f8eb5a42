namespace DirectorySync;

/// <summary>
/// Extension methods for nullable booleans (bool?) to support easy conversion
/// to <see cref="TriState" />.
/// </summary>
public static class TriStateExtensions
{
    /// <summary>
    /// Converts a nullable boolean (bool?) to the corresponding
    /// <see cref="TriState" /> value.
    /// </summary>
    /// <param name="value">
    /// The nullable boolean to convert.
    /// </param>
    /// <returns>
    /// The corresponding <see cref="TriState" /> value:
    /// <see cref="TriState.NotSet" /> for null.
    /// <see cref="TriState.False" /> for false.
    /// <see cref="TriState.True" /> for true.
    /// </returns>
    public static TriState ToTriState(this bool? value)
    {
        // HasValue is tested first so Value is read only when set; null maps to NotSet, not False.
        return !value.HasValue
            ? TriState.NotSet
            : !value.Value
                ? TriState.False
                : TriState.True;
    }
}
