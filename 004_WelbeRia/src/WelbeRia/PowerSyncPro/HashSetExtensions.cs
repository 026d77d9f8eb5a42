/*
 * Adds every item of a sequence to a hash set, and items already present are skipped without
 * error.
 */
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro;
public static class HashSetExtensions
{
    public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> collection)
    {
        foreach (var item in collection)
            set.Add(item);
    }
}
