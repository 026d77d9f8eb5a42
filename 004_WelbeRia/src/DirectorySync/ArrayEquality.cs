/*
 * Compares two arrays element by element, and treats two nulls as equal.
 */
namespace DirectorySync;

public static class ArrayEquality
{
    public static bool SequenceEquals<T>(T[] first, T[] second)
    {
        // A null first array matches only a null second array. After this line first is non-null,
        // so a null second returns false.
        if (first == null) return second == null;

        if (second == null) return first == null;

        if (first.Length != second.Length) return false;

        // Uses T's default equality, so elements go through Equals or IEquatable<T>.
        var comparer = EqualityComparer<T>.Default;
        for (var i = 0; i < first.Length; i++)
        {
            if (!comparer.Equals(first[i], second[i])) return false;
        }

        return true;
    }
}
