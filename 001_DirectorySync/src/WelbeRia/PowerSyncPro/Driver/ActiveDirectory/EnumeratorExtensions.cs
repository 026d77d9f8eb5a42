/*
 * Yields the queue's items in order without removing them, over the snapshot that ConcurrentQueue
 * enumeration takes.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory;

public static class EnumeratorExtensions
{
    public static IEnumerable<T> DequeueAsEnumerable<T>(this ConcurrentQueue<T> queue)
    {
        foreach (var equeue in queue)
        {
            yield return equeue;
        }
    }
}
