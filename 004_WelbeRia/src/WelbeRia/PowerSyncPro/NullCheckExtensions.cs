#nullable enable
using System;

namespace WelbeRia.PowerSyncPro;
public static class NullCheckExtensions
{
    /// <summary>
    /// Asserts that the value is not null. Used for Nullable reference type checking.
    /// </summary>
    /// <param name="itemToCheck">The value that will be compared to null.</param>
    /// <exception cref="ArgumentNullException">Thrown when the value is <c>null</c>.</exception>
    public static void AssertNotNull<T>([System.Diagnostics.CodeAnalysis.NotNull] this T itemToCheck) where T : class
    {
        if (itemToCheck is null)
        {
            throw new ArgumentNullException(nameof(itemToCheck),
                $"The object of type {typeof(T).Name} is null and the system was expecting a non-null value.");
        }
    }

    /// <summary>
    /// Asserts that the date is not null and has a value.
    /// </summary>
    /// <param name="itemToCheck">The nullable date to validate.</param>
    /// <exception cref="ArgumentNullException">Thrown when the date is <c>null</c> or has no value.</exception>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
    public static void AssertNotNull([System.Diagnostics.CodeAnalysis.NotNull] this DateTime? itemToCheck)
    {
        if (itemToCheck == null || !itemToCheck.HasValue)
        {
            throw new ArgumentNullException(
                $"The object of type {typeof(DateTime).Name} is null and the system was expecting a non-null value. ");
        }
    }
}
