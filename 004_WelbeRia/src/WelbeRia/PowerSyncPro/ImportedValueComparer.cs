/*
 * Compares imported values so that byte sequences are equal by content rather than by reference.
 * Other values use default equality, and two nulls count as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelbeRia.PowerSyncPro;
public class ImportedValueComparer : IEqualityComparer<object?>
{
    public bool Equals(object? x, object? y)
    {
        if (x is null)
        {
            return y is null;
        }

        if (y is null)
        {
            return false;
        }

        // When only x is a byte sequence, the code falls through to default equality, which
        // compares arrays by reference.
        if (x is IEnumerable<byte> xEnumerable)
        {
            if (y is IEnumerable<byte> yEnumerable)
            {
                return xEnumerable.SequenceEqual(yEnumerable);
            }
        }

        return EqualityComparer<object?>.Default.Equals(x, y);
    }

    public int GetHashCode(object? obj)
    {
        // Hashing the array's contents gives arrays with equal contents the same hash code, which
        // matches the content comparison in Equals.
        if (obj is byte[] array)
        {
            var hashCode = new HashCode();
            hashCode.AddBytes(array);
            return hashCode.ToHashCode();
        }

        return EqualityComparer<object?>.Default.GetHashCode(obj);
    }
}
