/*
 * Removes and returns the first list element matching a predicate, or returns null when none
 * matches.
 */
namespace DirectorySync;

using System;
using System.Collections.Generic;

public static class ListExtensions
{
	public static T? FindAndRemove<T>(this List<T> list, Predicate<T> match)
		where T: class
	{
		T? result = list.Find(match);
		if(result is not null) { list.Remove(result); }
		return result;
	}
}
