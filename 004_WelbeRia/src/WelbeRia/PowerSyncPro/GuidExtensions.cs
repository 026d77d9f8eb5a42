/*
 * Formats a Guid in its default hyphenated form in upper case, and the nullable overload returns
 * null for null.
 */
#nullable enable
using System;

namespace WelbeRia.PowerSyncPro;
public static class GuidExtensions
{
    public static string ToUpperString(this Guid guid)
    {
        return guid.ToString().ToUpper();
    }
    public static string? ToUpperString(this Guid? guid)
    {
        return guid == null ? null : ToUpperString(guid.Value);
    }
}
