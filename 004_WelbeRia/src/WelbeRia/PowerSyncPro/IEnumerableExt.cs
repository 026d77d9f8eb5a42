/*
 * Sequence helpers that wrap one item as a sequence, read a dictionary value with a fallback, and
 * run an action over consecutive batches of a list, sequence or async stream. The batch methods
 * fill one reused list and hand it to the action each time it reaches batchSize, then hand over
 * any final partial batch. The list is cleared after each call, so the action must copy it if it
 * needs the items later.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelbeRia.PowerSyncPro;

public static class IEnumerableExt
{
    public static IEnumerable<T> Yield<T>(this T item)
    {
        yield return item;
    }

    /// <summary>
    /// A missing key returns defaultValue, which is default(TV) when the argument is omitted.
    /// </summary>
    public static TV? GetValue<TK, TV>(this IDictionary<TK, TV> dict, TK key, TV? defaultValue = default) =>
    dict.TryGetValue(key, out var value) ? value : defaultValue;

    public static void ExecuteInBatches<T>(
    this IEnumerable<T> records,
    int batchSize,
    Action<List<T>> action)
    {
        // A list already smaller than one batch is passed to the action as-is, without copying,
        // and an empty list skips the action.
        if (records is List<T> list && list.Count < batchSize)
        {
            if (list.Count > 0)
            {
                action(list);
            }
            return;
        }

        // A batchSize of 0 or 1 gives one-item batches. A negative size throws from the List
        // constructor.
        var queue = new List<T>(batchSize);
        foreach (var rec in records)
        {
            queue.Add(rec);
            // With batchSize 3 and 7 items, the action receives 3 items, then 3, then a final
            // batch of 1.
            if (queue.Count >= batchSize)
            {
                action(queue);
                // Clearing keeps the same list object for the next batch, so every call receives
                // the same instance.
                queue.Clear();
            }
        }

        if (queue.Count > 0)
        {
            action(queue);
        }
    }
    public static async Task ExecuteInBatchesAsync<T>(
    this IEnumerable<T> records,
    int batchSize,
    Func<List<T>, Task> action)
    {
        // This shortcut calls the action even for an empty list, unlike the synchronous overload.
        if (records is List<T> list && list.Count < batchSize)
        {
            await action(list);
            return;
        }

        var queue = new List<T>(batchSize);
        foreach (var rec in records)
        {
            queue.Add(rec);
            if (queue.Count >= batchSize)
            {
                await action(queue);
                queue.Clear();
            }
        }

        if (queue.Count > 0)
        {
            await action(queue);
        }
    }
    public static async Task ExecuteInBatchesAsync<T>(
    this IAsyncEnumerable<T>? records,
    int batchSize,
    Func<List<T>, Task> action)
    {
        // A null stream produces no calls.
        if (records is null) return;

        if (records is List<T> list && list.Count < batchSize)
        {
            await action(list);
            return;
        }

        var queue = new List<T>(batchSize);
        await foreach (var rec in records)
        {
            queue.Add(rec);
            if (queue.Count >= batchSize)
            {
                await action(queue);
                queue.Clear();
            }
        }

        if (queue.Count > 0)
        {
            await action(queue);
        }
    }

}
