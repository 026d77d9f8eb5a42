using global::System;
using global::System.CodeDom.Compiler;
using global::System.Diagnostics;
using global::System.Diagnostics.CodeAnalysis;

namespace Serialization;
/// <summary>
/// Represents a Windows handle, which can represent many different types of resource objects that users are prevented from accessing directly, most commonly a file pointer.
/// </summary>
[DebuggerDisplay("{Value}")]
[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.106+a37a0b4b70")]
internal readonly struct NativeHandle : IEquatable<NativeHandle>
{
  internal readonly nint Value;
  /// <param name="value">Initializes a new instance of the <see cref="NativeHandle" /> struct.</param>
  internal NativeHandle(nint value)
  {
    Value = value;
  }
  /// <summary>Gets a <c>null</c> handle.</summary>
  [SuppressMessage(
    "Naming",
    "CA1720:Identifier contains type name",
    Justification = "P/Invoke API"
  )]
  internal static NativeHandle Null => default;
  /// <summary>Gets a value indicating whether this instance is a null handle.</summary>
  internal readonly bool IsNull => Value == 0;
  /// <summary>Performs an explicit conversion from <see cref="NativeHandle" /> to <see cref="nint" />.</summary>
  /// <param name="value">The value.</param>
  /// <returns>The result of the conversion.</returns>
  public static explicit operator nint(NativeHandle value) => value.Value;
  /// <summary>Performs an implicit conversion from <see cref="nint" /> to <see cref="NativeHandle" />.</summary>
  /// <param name="value">The value.</param>
  /// <returns>The result of the conversion.</returns>
  [SuppressMessage(
    "Usage",
    "CA2225:Operator overloads have named alternates",
    Justification = "C# uses an implicit conversion to NativeHandle"
  )]
  public static implicit operator NativeHandle(nint value) => new NativeHandle(value);
  /// <summary>Implements the operator ==.</summary>
  /// <param name="left">The left.</param>
  /// <param name="right">The right.</param>
  /// <returns>The result of the operator.</returns>
  [System.Diagnostics.CodeAnalysis.SuppressMessage(
    "Usage",
    "CA2225:Operator overloads have named alternates",
    Justification = "Equals is provided"
  )]
  public static bool operator ==(NativeHandle left, NativeHandle right) => left.Value == right.Value;
  /// <summary>Implements the operator !=.</summary>
  /// <param name="left">The left.</param>
  /// <param name="right">The right.</param>
  /// <returns>The result of the operator.</returns>
  [System.Diagnostics.CodeAnalysis.SuppressMessage(
    "Usage",
    "CA2225:Operator overloads have named alternates",
    Justification = "Equals is provided"
  )]
  public static bool operator !=(NativeHandle left, NativeHandle right) => !(left == right);
  /// <inheritdoc />
  public bool Equals(NativeHandle other) => Value == other.Value;
  /// <inheritdoc />
  public override bool Equals(object? obj) => obj is NativeHandle other && Equals(other);
  /// <inheritdoc />
  public override int GetHashCode() => Value.GetHashCode();
  /// <inheritdoc />
  public override string? ToString() => $"0x{Value:x}";
}
