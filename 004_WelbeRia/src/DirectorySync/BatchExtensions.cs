/*
 * Splits sequences into batches for a callback, wraps a value as a one-item sequence, and looks up
 * dictionary keys with a fallback. Each batching method fills one reused list, calls the action
 * whenever it reaches batchSize, clears it, and flushes any remainder at the end, so 7 records
 * with batchSize 3 give calls of 3, 3 and 1.
 */
#nullable enable
namespace DirectorySync;

using System;
using System.Threading.Tasks;
using System.Collections.Generic;

public static class BatchExtensions
{
	public static IEnumerable<T> ToSingleItemEnumerable<T>(this T value)
	{
		yield return value;
	}
	public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue=default!)
	{
		if(!dictionary.TryGetValue(key, out TValue? o)) { return defaultValue; }
		return o;
	}
	public static void Batch<T>(this IEnumerable<T> records, int batchSize, System.Action<List<T>> action)
	{
		// A List shorter than batchSize is handed to the action itself rather than copied into a
		// new batch, and an empty one triggers no call at all.
		if(records is List<T> list && list.Count < batchSize)
		{
			if(list.Count > 0) { action(list); }
			return;
		}
		
		List<T> batch = new(batchSize);
		
		foreach(T record in records)
		{
			batch.Add(record);
			
			if(batch.Count >= batchSize)
			{
				action(batch);
				// The list is cleared after the action returns, so a callback that keeps a
				// reference to it sees it emptied and refilled.
				batch.Clear();
			}
		}
		
		if(batch.Count > 0) { action(batch); }
	}
	
	public static async Task BatchAsync<T>(this IEnumerable<T> records, int batchSize, Func<List<T>, Task> action)
	{
		if(records is List<T> list && list.Count < batchSize)
		{
			if(list.Count > 0) { await action(list); }
			return;
		}
		
		List<T> batch = new(batchSize);
		
		foreach(T record in records)
		{
			batch.Add(record);
			
			if(batch.Count >= batchSize)
			{
				await action(batch);
				batch.Clear();
			}
		}
		
		if(batch.Count > 0) { await action(batch); }
	}
	
	public static async Task BatchAsync<T>(this IAsyncEnumerable<T> records, int batchSize, Func<List<T>, Task> action)
	{
		// A null sequence is treated as empty and the action is never called.
		if(records is null) { return; }
		
		if(records is List<T> list && list.Count < batchSize)
		{
			if(list.Count > 0) { await action(list); }
			return;
		}
		
		List<T> batch = new(batchSize);
		
		await foreach(T record in records)
		{
			batch.Add(record);
			
			if(batch.Count >= batchSize)
			{
				await action(batch);
				batch.Clear();
			}
		}
		
		if(batch.Count > 0) { await action(batch); }
	}
}
