/*
 * Removes and returns the first list item that matches a predicate. If none matches, it returns
 * null and leaves the list unchanged.
 */
using System;
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro;

public static class ListExtensions
{
    public static T? FindAndRemove<T>(this List<T> list, Predicate<T> filter) where T
        : class
    {
        var item = list.Find(filter);
        if (item != null)
        {
            list.Remove(item);
        }
        return item;
    }
}
