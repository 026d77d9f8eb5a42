/*
 * Compares objects so that two byte sequences are equal when their contents match, falling back to
 * default equality for every other type.
 */
namespace DirectorySync;

using System;
using System.Linq;
using System.Collections.Generic;

public class ByteSequenceComparer : IEqualityComparer<object>
{
	public ByteSequenceComparer() { }
	public bool Equals(object? x, object? y)
	{
		// Two nulls are equal; a null and a non-null are not.
		if (x is null) { return y is null; }
		if (y is null) { return false; }
		
		if(x is IEnumerable<byte> xBytes
		&& y is IEnumerable<byte> yBytes)
		{
			return xBytes.SequenceEqual(yBytes);
		}
		
		return EqualityComparer<object>.Default.Equals(x, y);
	}
	public int GetHashCode(object obj)
	{
		// Hashes array contents, so two arrays with the same bytes get the same hash.
		if(obj is byte[] bytes)
		{
			HashCode hashCode = new();
			hashCode.AddBytes(bytes);
			
			return hashCode.ToHashCode();
		}
		
		return EqualityComparer<object>.Default.GetHashCode(obj);
	}
}
