using global::System;
using global::System.Diagnostics;

namespace Serialization;
/// <summary>
/// Represents a read-only UTF-16 string pointer obtained through interop.
/// </summary>
[DebuggerDisplay("{DebuggerDisplay}")]
internal readonly unsafe struct CharPointer : IEquatable<CharPointer>
{
  internal readonly char* Pointer;
  /// <summary>Initializes a new instance of the <see cref="CharPointer" /> struct.</summary>
  /// <param name="value">The value.</param>
  internal CharPointer(char* value)
  {
    Pointer = value;
  }

  /// <summary>Performs an implicit conversion from <see cref="CharPointer" /> to <see cref="char"/>*.</summary>
  /// <param name="value">The value.</param>
  /// <returns>The result of the conversion.</returns>
  public static implicit operator char*(CharPointer value) => value.Pointer;

  /// <summary>Performs an implicit conversion from <see cref="char"/>* to <see cref="CharPointer" />.</summary>
  /// <param name="value">The value.</param>
  /// <returns>The result of the conversion.</returns>
  public static implicit operator CharPointer(char* value) => new CharPointer(value);

  /// <inheritdoc />
  public bool Equals(CharPointer other) => Pointer == other.Pointer;

  /// <inheritdoc />
  public override bool Equals(object? obj) => obj is CharPointer other && Equals(other);

  /// <inheritdoc />
  public override int GetHashCode() => unchecked((int)Pointer);

  /// <summary>Gets the number of characters up to the first null character.</summary>
  internal int Length
  {
    get
    {
      char* p = Pointer;
      if (p == null)
      {
        return 0;
      }

      while (*p != '\0')
      {
        p++;
      }

      return checked((int)(p - Pointer));
    }
  }

  /// <inheritdoc />
  public override string? ToString() => Pointer is null ? null : new string(Pointer);

  /// <summary>Returns a span of the characters in this string.</summary>
  internal ReadOnlySpan<char> AsSpan() => Pointer is null ? default : new ReadOnlySpan<char>(Pointer, Length);

  private string? DebuggerDisplay => ToString();
}
