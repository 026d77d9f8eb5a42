/*
 * Compares two arrays element by element with the default equality comparer for T, treating two
 * nulls as equal and exactly one null as unequal.
 */
namespace WelbeRia.PowerSyncPro.Agents
{
    public static class ArrayHelpers
    {
        public static bool ArrayEquals<T>(T[] a, T[] b)
        {
            if (a == null)
            {
                return b == null;
            }

            if (b == null)
            {
                return a == null;
            }

            // Unequal lengths end early, so [1,2] against [1,2,3] is false.
            if (a.Length != b.Length)
            {
                return false;
            }

            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < a.Length; i++)
            {
                if (!comparer.Equals(a[i], b[i])) return false;
            }
            return true;
        }
    }
}
