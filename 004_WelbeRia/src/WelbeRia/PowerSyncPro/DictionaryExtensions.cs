/*
 * Dictionary helpers. GetOrAdd returns a stored value, or computes, stores and returns one for a
 * missing key. GetAllValues gathers the distinct values found for a list of keys.
 */
using System;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro;
public static class DictionaryExtensions
{
    public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> getValueFunction)
    {
        if (dictionary.TryGetValue(key, out var value))
        {
            return value;
        }
        // The factory runs only on a miss, so it is called at most once per key while that entry
        // stays in the dictionary.
        value = getValueFunction(key);
        dictionary.Add(key, value);
        return value;
    }

    public static HashSet<TValue> GetAllValues<TKey, TValue>(
    this Dictionary<TKey, TValue> dictionary,
    List<TKey> keys)
    {
        var values = new HashSet<TValue>();
        foreach (var key in keys)
        {
            // Keys that are not present are skipped, and equal values from different keys collapse
            // into one set entry.
            if (dictionary.TryGetValue(key, out var value))
                values.Add(value);
        }
        return values;
    }
}
