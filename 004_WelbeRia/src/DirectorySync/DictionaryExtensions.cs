/*
 * Adds two helpers: fetch-or-create for a single key, and collecting the values found for a list
 * of keys.
 */
using System.Collections.Generic;

namespace DirectorySync;

public static class DictionaryExtensions
{
	public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, System.Func<TKey, TValue> valueFactory)
	{
		if (dictionary.TryGetValue(key, out var value))
		{
			return value;
		}
		value = valueFactory(key);
		dictionary.Add(key, value);
		return value;
	}

	/// <summary>
	/// Keys missing from the dictionary are skipped, and a value shared by several keys appears
	/// once.
	/// </summary>
	public static HashSet<TValue> GetValues<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, List<TKey> keys)
	{
		HashSet<TValue> hashSet = new HashSet<TValue>();
		foreach (TKey item in keys)
		{
			if (dictionary.TryGetValue(item, out var value))
			{
				hashSet.Add(value);
			}
		}
		return hashSet;
	}
}
