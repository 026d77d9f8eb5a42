/*
 * Guard extensions that throw ArgumentNullException when a reference or a nullable DateTime is
 * null, with a message naming the expected type. The NotNull attribute lets nullable analysis
 * treat the argument as non-null once the call returns.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace DirectorySync
{
    public static class NullCheckExtensions
    {
        public static void EnsureNotNull<T>([NotNull] this T itemToCheck) where T : class
        {
            if ((itemToCheck == null))
            {
                // typeof(T) is the static type at the call site, not the runtime type of the
                // object.
                throw new ArgumentNullException(nameof(itemToCheck), StringJoiner.Concatenate(
                    "The object of type ",
                    typeof(T).Name,
                    " is null and the system was expecting a non-null value."));
            }
        }

        public static void EnsureNotNull([NotNull] this DateTime? itemToCheck)
        {
            if ((!itemToCheck.HasValue || !itemToCheck.HasValue))
            {
                throw new ArgumentNullException(StringJoiner.Concatenate(
                    "The object of type ",
                    typeof(DateTime).Name,
                    " is null and the system was expecting a non-null value. "));
            }
        }
    }
}
