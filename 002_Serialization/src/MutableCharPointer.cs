using global::System;
using global::System.CodeDom.Compiler;
using global::System.Diagnostics;
using global::System.Diagnostics.CodeAnalysis;

namespace Serialization;
/// <summary>
/// Represents a UTF-16 Unicode string pointer obtained through interop.
/// </summary>
[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.106+a37a0b4b70")]
[DebuggerDisplay("{Value}")]
internal readonly unsafe struct MutableCharPointer : IEquatable<MutableCharPointer>
{
  internal readonly char* Pointer;
  /// <summary>Initializes a new instance of the <see cref="MutableCharPointer" /> struct.</summary>
  /// <param name="value">The value.</param>
  internal MutableCharPointer(char* value)
  {
    Pointer = value;
  }

  /// <summary>Performs an implicit conversion from <see cref="MutableCharPointer" /> to <see cref="char"/>*.</summary>
  /// <param name="value">The value.</param>
  /// <returns>The result of the conversion.</returns>
  public static implicit operator char*(MutableCharPointer value) => value.Pointer;

  /// <summary>Performs an implicit conversion from <see cref="char"/>* to <see cref="MutableCharPointer" />.</summary>
  /// <param name="value">The value.</param>
  /// <returns>The result of the conversion.</returns>
  public static implicit operator MutableCharPointer(char* value) => new MutableCharPointer(value);

  /// <summary>Implements the operator ==.</summary>
  /// <param name="left">The left.</param>
  /// <param name="right">The right.</param>
  /// <returns>The result of the operator.</returns>
  [System.Diagnostics.CodeAnalysis.SuppressMessage(
    "Usage",
    "CA2225:Operator overloads have named alternates",
    Justification = "Equals(object) is provided."
  )]
  public static bool operator ==(MutableCharPointer left, MutableCharPointer right) => left.Pointer == right.Pointer;

  /// <summary>Implements the operator !=.</summary>
  /// <param name="left">The left.</param>
  /// <param name="right">The right.</param>
  /// <returns>The result of the operator.</returns>
  [System.Diagnostics.CodeAnalysis.SuppressMessage(
    "Usage",
    "CA2225:Operator overloads have named alternates",
    Justification = "Equals(object) is provided."
  )]
  public static bool operator !=(MutableCharPointer left, MutableCharPointer right) => !(left == right);

  /// <inheritdoc />
  public bool Equals(MutableCharPointer other) => Pointer == other.Pointer;

  /// <inheritdoc />
  public override bool Equals(object? obj) => obj is MutableCharPointer other && Equals(other);

  /// <inheritdoc />
  public override int GetHashCode() => unchecked((int)Pointer);

  /// <inheritdoc />
  public override string? ToString() => new CharPointer(Pointer).ToString();

  /// <summary>Performs an implicit conversion from <see cref="MutableCharPointer" /> to <see cref="CharPointer" />.</summary>
  /// <param name="value">The value.</param>
  /// <returns>The result of the conversion.</returns>
  public static implicit operator CharPointer(MutableCharPointer value) => new CharPointer(value.Pointer);

  /// <summary>Gets the number of characters up to the first null character.</summary>
  internal int Length => new CharPointer(Pointer).Length;

  /// <summary>Returns a span of the characters in this string.</summary>
  internal Span<char> AsSpan() => Pointer is null ? default : new Span<char>(Pointer, Length);

  private string? DebuggerDisplay => ToString();
}
